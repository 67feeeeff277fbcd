using Rewired;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// Builds the paint diffuse texture from stripe masks and colours, and switches the body
    /// between the paintshop material and the procedural material.
    /// </summary>
    [RequireComponent(typeof(Body))]
    public class BodyPaint : MonoBehaviour
    {
        /// <summary>
        /// Roughness associated with the vehicle body paint, this can be 
        /// changed on the fly to change the behavour of the car paint. 
        /// Range between 0 and 1.
        /// </summary>
        [Range(0f, 1f)]
        public float roughness = 0.12941177f; // should be 33 / 255
        /// <summary>
        /// Metallic feel of the vehicle body paint used for reflective 
        /// surfaces, this can be changed on the fly to change the 
        /// behavour of the car paint. Range between 0 and 1.
        /// </summary>

        [Range(0f, 1f)]
        public float metallic = 0.16470589f; // should be 42 / 255
        /// <summary>
        /// Vehicle body object mesh renderer.
        /// </summary>
        public MeshRenderer bodyWork;
        /// <summary>
        /// This material is the one player modifies for specific 
        /// vehicle paintshop things.
        /// </summary>
        public Material paintMaterial;
        /// <summary>
        /// This material is the one we switch too when we are not in paintshop, to give
        /// us a better quality material with procedural textures.
        /// </summary>
        public ProceduralMaterial bodyPbr;

        private ProceduralMaterial substanceReference = null;

        /// <summary>
        /// Normal map of vehicle body object, used with paintshop material.
        /// </summary>
        public Texture2D normalMap;

        /// <summary>
        /// Dirt mask used to apply dirt to the vehicle body object.
        /// </summary>
        public Texture2D dirtMask;
        /// <summary>
        /// World space normal map of vehicle body object, used to apply 
        /// dirt to the upwards facing parts of the vehicle body object.
        /// </summary>
        public Texture2D worldSpaceNormal;
        /// <summary>
        /// Position map of vehicle body object, used to fade out dirt 
        /// level towards the roof.
        /// </summary>
        public Texture2D position;
        /// <summary>
        /// Position Y map of vehicle body object, used to fade out dirt 
        /// level towards the roof.
        /// </summary>
        public Texture2D positionY;
        /// <summary>
        /// Stripe decal asset to build 2nd body layer texture, this is only loaded if the selected stripe 
        /// type has this asset bit flipped.
        /// </summary>
        public TextAsset stripe1;
        /// <summary>
        /// Stripe decal asset to build 3rd body layer texture, this is only loaded if the selected stripe
        /// type has this asset bit flipped.
        /// </summary>
        public TextAsset stripe2;
        /// <summary>
        /// Stripe decal asset to build 4th body layer texture, this is only loaded if the selected stripe
        /// type has this asset bit flipped.
        /// </summary>
        public TextAsset stripe3;
        /// <summary>
        /// Stripe decal asset to build 5th body layer texture, this is only loaded if the selected stripe
        /// type has this asset bit flipped.
        /// </summary>
        public TextAsset stripe4;
        /// <summary>
        /// Stripe decal asset to build 6th body layer texture, this is only loaded if the selected stripe
        /// type has this asset bit flipped.
        /// </summary>
        public TextAsset stripe5;
        /// <summary>
        /// Stripe decal asset to build 7th body layer texture, this is only loaded if the selected stripe
        /// type has this asset bit flipped.
        /// </summary>
        public TextAsset stripe6;
        /// <summary>
        /// Stripe decal asset to build 8th body layer texture, this is only loaded if the selected stripe
        /// type has this asset bit flipped.
        /// </summary>
        public TextAsset stripe7;
        /// <summary>
        /// Stripe decal asset to build 9th body layer texture, this is only loaded if the selected stripe
        /// type has this asset bit flipped.
        /// </summary>
        public TextAsset stripe8;
        /// <summary>
        /// Current paintshop diffuse texture.
        /// </summary>
        private Texture2D diffuse;
        /// <summary>
        /// Processing flag used to limit thread usage, this needs to be here
        /// as we dont know when the substance material is doing its texture 
        /// or mesh generation.
        /// </summary>
        private bool processing = false;
        /// <summary>
        /// Invalidate procedural material flag, used to trigger updates of 
        /// procedural textures.
        /// </summary>
        private bool invalidMaterial = true;

        private Body body;

        /// <summary>
        /// Diffuse and stripe buffers are textureSize squared pixels; stripe data must match this
        /// size.
        /// </summary>
        private int textureSize = 1024;

        private PaintMode mode = PaintMode.Paintshop;

        private void OnEnable()
        {
            body = GetComponent<Body>();
        }

        private void Start()
        {
            diffuse = new Texture2D(textureSize, textureSize, TextureFormat.RGB24, false);
            UpdateTextures();

            // Assigning through bodyWork.material yields the renderer's instance, which is kept so
            // procedural inputs change this car only.
            if (substanceReference == null)
            {
                // keep a reference to the procedural material to access texture readable data
                bodyWork.material = bodyPbr;
                substanceReference = bodyWork.material as ProceduralMaterial;
                // This setting is global to all procedural materials, not just this body.
                ProceduralMaterial.substanceProcessorUsage = ProceduralProcessorUsage.Half;
            }

            bodyWork.material = paintMaterial;

            bodyWork.material.SetTexture("_MainTex", diffuse);
            bodyWork.material.SetTexture("_BumpMap", normalMap);
            bodyWork.material.SetFloat("_Metallic", metallic);
            // The shader takes glossiness, the inverse of roughness.
            bodyWork.material.SetFloat("_Glossiness", 1 - roughness);
        }

        private void Update()
        {
            UpdateProceduralTextures();
        }

        private void UpdateProceduralTextures()
        {
            if (body.BodyMode == PaintMode.Paintshop)
            {
                if (invalidMaterial)
                {
                    UpdateTextures();
                    invalidMaterial = false;
                    if (processing)
                    {
                        VFactory.Loading -= 1;
                    }
                    processing = false;
                }
            }
            else if (body.BodyMode == PaintMode.Normal)
            {
                // need to check if we are actually proccessing materials here
                if (invalidMaterial && substanceReference != null && !substanceReference.isProcessing && !processing)
                {
                    UpdateTextures();

                    substanceReference.SetProceduralTexture("Diffuse", diffuse);
                    substanceReference.SetProceduralTexture("Normal", normalMap);
                    substanceReference.SetProceduralFloat("Metallic", metallic);
                    substanceReference.SetProceduralFloat("Roughness", roughness);
                    substanceReference.SetProceduralTexture("DirtMask", dirtMask);
                    substanceReference.SetProceduralTexture("WorldSpaceNormal", worldSpaceNormal);
                    substanceReference.SetProceduralTexture("Position", position);
                    substanceReference.SetProceduralTexture("PositionY", positionY);
                    substanceReference.SetProceduralColor("DirtColor", body.Dirtcolor);
                    substanceReference.SetProceduralFloat("DirtLevel", body.Dirt);
                    substanceReference.SetProceduralFloat("RustLevel", body.Rust);
                    substanceReference.SetProceduralFloat("WearLevel", body.Wear);
                    // Counts a pending rebuild; it is decremented below once isProcessing clears,
                    // keeping the two balanced.
                    VFactory.Loading += 1;
                    substanceReference.RebuildTextures();
                    invalidMaterial = false;
                    processing = true;
                }
            }
            if (substanceReference != null && !substanceReference.isProcessing && processing)
            {
                processing = false;
                VFactory.Loading -= 1;
            }

            // The procedural material is swapped in only after its rebuild finishes, so the
            // paintshop look stays visible meanwhile.
            if (body.BodyMode == PaintMode.Normal && mode == PaintMode.Paintshop && !processing)
            {
                mode = PaintMode.Normal;
                bodyWork.material = substanceReference;
            }
            else if (body.BodyMode == PaintMode.Paintshop && mode != PaintMode.Paintshop)
            {
                // Leaving the normal mode drops the processing flag and releases its pending
                // VFactory.Loading count.
                if (processing)
                {
                    VFactory.Loading -= 1;
                }
                processing = false;
                mode = PaintMode.Paintshop;
                bodyWork.material = paintMaterial;
                bodyWork.material.SetTexture("_MainTex", diffuse);
                bodyWork.material.SetTexture("_BumpMap", normalMap);
                bodyWork.material.SetFloat("_Metallic", metallic);
                bodyWork.material.SetFloat("_Glossiness", 1 - roughness);
            }
        }

        /// <summary>
        /// With invalidate true the textures are rebuilt on the next Update; otherwise the material
        /// matching the current body mode is applied at once.
        /// </summary>
        public void ChangeMaterial(bool invalidate)
        {
            if (invalidate)
            {
                invalidMaterial = true;
            }
            else
            {
                if (body.BodyMode == PaintMode.Normal)
                {
                    mode = PaintMode.Normal;
                    bodyWork.material = substanceReference;
                }
                else
                {
                    mode = PaintMode.Paintshop;
                    bodyWork.material = paintMaterial;
                    bodyWork.material.SetTexture("_MainTex", diffuse);
                    bodyWork.material.SetTexture("_BumpMap", normalMap);
                    bodyWork.material.SetFloat("_Metallic", metallic);
                    bodyWork.material.SetFloat("_Glossiness", 1 - roughness);
                }
            }
        }

        private void UpdateTextures()
        {
            // Per-pixel stripe coverage; stripes add into it, so overlapping stripes sum and are
            // capped at 255 below.
            short[] tmp = new short[textureSize * textureSize];

            // Each bit of Stripetype selects one stripe asset, bit 0 for stripe1 through bit 7 for
            // stripe8.
            if ((body.Stripetype >> 0 & 1) == 1)
            {
                ApplyStripe(ref tmp, ref stripe1);
            }
            if ((body.Stripetype >> 1 & 1) == 1)
            {
                ApplyStripe(ref tmp, ref stripe2);
            }
            if ((body.Stripetype >> 2 & 1) == 1)
            {
                ApplyStripe(ref tmp, ref stripe3);
            }
            if ((body.Stripetype >> 3 & 1) == 1)
            {
                ApplyStripe(ref tmp, ref stripe4);
            }
            if ((body.Stripetype >> 4 & 1) == 1)
            {
                ApplyStripe(ref tmp, ref stripe5);
            }
            if ((body.Stripetype >> 5 & 1) == 1)
            {
                ApplyStripe(ref tmp, ref stripe6);
            }
            if ((body.Stripetype >> 6 & 1) == 1)
            {
                ApplyStripe(ref tmp, ref stripe7);
            }
            if ((body.Stripetype >> 7 & 1) == 1)
            {
                ApplyStripe(ref tmp, ref stripe8);
            }

            byte pR = ((Color32)body.Paintcolor).r;
            byte pG = ((Color32)body.Paintcolor).g;
            byte pB = ((Color32)body.Paintcolor).b;
            byte sR = ((Color32)body.Stripecolor).r;
            byte sG = ((Color32)body.Stripecolor).g;
            byte sB = ((Color32)body.Stripecolor).b;

            // only RGB as substance app expects RGB
            byte[] tmp2 = new byte[textureSize * textureSize * 3];
            int p = 0;
            for (int i = 0; i < textureSize * textureSize; i++)
            {
                int mask;
                if (tmp[i] < 255)
                {
                    mask = tmp[i];
                }
                else
                {
                    mask = 255;
                }
                byte m = (byte)mask;

                // Coverage 0 is plain paint and 255 plain stripe colour.
                if (m == 0)
                {
                    tmp2[p] = (byte)pR;
                    tmp2[p + 1] = (byte)pG;
                    tmp2[p + 2] = (byte)pB;
                }
                else if (m == 255)
                {
                    tmp2[p] = (byte)sR;
                    tmp2[p + 1] = (byte)sG;
                    tmp2[p + 2] = (byte)sB;
                }
                else
                {
                    // Blends by coverage over 256, so mixed pixels come out slightly dark.
                    // Example: m = 128, stripe 255, paint 0 gives 127.
                    tmp2[p] = (byte)((sR * m / 256) + (pR * (255 - m) / 256));
                    tmp2[p + 1] = (byte)((sG * m / 256) + (pG * (255 - m) / 256));
                    tmp2[p + 2] = (byte)((sB * m / 256) + (pB * (255 - m) / 256));
                }
                p = p + 3;
            }
            diffuse.LoadRawTextureData(tmp2);
            diffuse.Apply();
        }

        private void ApplyStripe(ref short[] buf, ref TextAsset stripe)
        {
            byte[] data = (byte[])stripe.bytes.Clone();
            int p = 0;
            int i = 0;
            // Stripe data is run-length coded: a 16-bit little-endian count, negative for a run of
            // one value, positive for that many literal bytes.
            while (p < data.Length - 1)
            {
                // Reading the two bytes as a short makes counts of 0x8000 and above negative,
                // which marks a run.
                short count = (short)(data[p] + (data[p + 1] << 8));
                if (count < 0)
                {
                    byte val = data[p + 2];
                    if (val == 0)
                    {
                        // A run of zeros only skips pixels, since adding 0 changes nothing.
                        i -= count;
                    }
                    else
                    {
                        while (count < 0)
                        {
                            buf[i] += val;
                            count++;
                            i++;
                        };
                    }
                    p += 3;
                }
                else
                {
                    // Literal bytes follow the count directly; each is added to one pixel.
                    p += 2;
                    while (count > 0)
                    {
                        buf[i] += data[p];
                        count--;
                        i++;
                        p++;
                    }
                }
            }
        }
    }
}
