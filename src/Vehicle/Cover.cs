/*
 * Controls a body cover's paint colour, dirt and wear, the material on its renderer, and
 * aerodynamic downforce pushed into the car's rigidbody. In Normal mode, changes to colour, dirt
 * or wear mark the material invalid; Update then feeds the values into the procedural material and
 * rebuilds its textures. Each rebuild counts in VFactory.Loading until it finishes. In Paintshop
 * mode a plain material shows the colour directly, and the values from before entering are saved.
 * Returning to Normal restores those values unless a Paint command made the new colour the
 * baseline. Leather covers get no wear, no downforce and no repaint through SetColor.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Cover : VComp
    {
        public enum CoverType
        {
            plastic,
            leather,
            metal,
            carbon,
        }

        #region private variables

        /// <summary>
        /// The mode starts as Paintshop until Init sets Normal directly. Because the Mode setter is
        /// bypassed, nothing is saved, restored or swapped then.
        /// </summary>
        private PaintMode mode = PaintMode.Paintshop;

        private Color dirtcolor = new Color(0.25490196078431370f, 0.11764705882352941f, 0.01176470588235294f);
        [SerializeField]
        private Color paintColor = Color.black;
        private Color initialColor = Color.black;

        /// <summary>
        /// Starts true, so the first Normal-mode Update builds the textures.
        /// </summary>
        private bool invalidMaterial = true;

        private float dirt;
        private float wear;

        private float initialDirt;
        private float initialWear;

        /// <summary>
        /// True while a rebuild started here is counted in VFactory.Loading. It ensures the count
        /// is decremented exactly once.
        /// </summary>
        private bool processing;

        #endregion private variables

        #region public variables

        public CoverType type;

        [Range(0, 1)]
        public float roughness = 0.129411764705882f;
        [Range(0, 1)]
        public float metallic = 0.16470588235294114f;

        public Texture2D worldSpaceNormal;
        public Texture2D positionY;
        public Material paintMaterial;
        public ProceduralMaterial coverPbr;
        private ProceduralMaterial substanceReference;

        public MeshRenderer paintMeshRenderer;
        public float downForce = 10;
        private float maxDownForce = 800;
        private float lift;

        #endregion public variables

        public PaintMode Mode
        {
            set
            {
                // Dirt and Wear are assigned while mode still holds the old value, so their
                // setters do not flag the material. This line flags it explicitly.
                if (value == PaintMode.Normal)
                {
                    paintColor = initialColor;

                    Dirt = initialDirt;
                    Wear = initialWear;

                    invalidMaterial = true;

                    SetColor(paintColor);
                }
                else if (value == PaintMode.Paintshop)
                {
                    // Entering the paintshop saves the current values as the ones Normal mode will
                    // restore.
                    initialColor = paintColor;

                    initialDirt = Dirt;
                    initialWear = Wear;
                }

                // mode must change before ChangeMaterial so that the material for the new mode is
                // chosen.
                mode = value;

                ChangeMaterial();
            }
        }

        public float Dirt
        {
            get { return dirt; }
            set
            {
                // The comparison uses the raw value, before clamping. Setting 1.5 while dirt is 1
                // still flags a rebuild, although the stored value stays 1.
                if (value != dirt)
                {
                    if (mode == PaintMode.Normal)
                    {
                        if (paintMeshRenderer != null)
                        {
                            invalidMaterial = true;
                        }
                    }
                }

                dirt = Mathf.Clamp01(value);
            }
        }

        public float Wear
        {
            get { return wear; }
            set
            {
                // Leather never wears.
                if (type == CoverType.leather)
                {
                    value = 0;
                }

                if (value != wear)
                {
                    if (mode == PaintMode.Normal)
                    {
                        if (paintMeshRenderer != null)
                        {
                            invalidMaterial = true;
                        }
                    }
                }

                wear = Mathf.Clamp01(value);
            }
        }

        public Color Dirtcolor
        {
            get { return dirtcolor; }
            set
            {
                // Unlike the other setters, this one flags a rebuild in Normal mode even when the
                // colour is unchanged.
                if (mode == PaintMode.Normal)
                {
                    if (paintMeshRenderer != null)
                    {
                        invalidMaterial = true;
                    }
                }

                dirtcolor = value;
            }
        }

        public Color PaintColor
        {
            get { return paintColor; }
            set
            {
                if (value != paintColor)
                {
                    if (mode == PaintMode.Normal)
                    {
                        if (paintMeshRenderer != null)
                        {
                            invalidMaterial = true;
                        }
                    }
                }

                paintColor = value;
            }
        }

        #region  Methods

        public override void Init()
        {
            base.Init();

            // Reading renderer.material returns a per-renderer instance. Keeping it as
            // substanceReference lets the procedural values change for this cover alone, and this
            // happens only once per component.
            if (Application.isPlaying)
            {
                if (paintMeshRenderer != null && substanceReference == null)
                {
                    paintMeshRenderer.material = coverPbr;
                    substanceReference = (ProceduralMaterial)paintMeshRenderer.material;

                    // Sets the global processor usage that Unity applies to all procedural
                    // materials.
                    ProceduralMaterial.substanceProcessorUsage = ProceduralProcessorUsage.Half;
                }
            }

            mode = PaintMode.Normal;
        }

        /// <summary>
        /// Calling with no colour only reapplies the stored paintColor to the renderer. Leather
        /// also ignores any colour passed.
        /// </summary>
        public void SetColor(Color color = default(Color))
        {
            if (color != default(Color))
            {
                if (type != CoverType.leather)
                {
                    paintColor = color;
                }
            }

            if (paintMeshRenderer != null)
            {
                paintMeshRenderer.material.color = paintColor;
            }
        }

        public void ChangeMaterial()
        {
            if (paintMeshRenderer != null)
            {
                if (mode == PaintMode.Normal)
                {
                    paintMeshRenderer.material = substanceReference;
                }
                else if (mode == PaintMode.Paintshop)
                {
                    paintMeshRenderer.material = paintMaterial;

                    // Glossiness is the inverse of roughness. For example, roughness 0.13 gives
                    // about 0.87.
                    paintMeshRenderer.material.SetColor("_Color", paintColor);
                    paintMeshRenderer.material.SetFloat("_Metallic", metallic);
                    paintMeshRenderer.material.SetFloat("_Glossiness", 1 - roughness);
                }
            }
        }

        void Update()
        {
            if (!inited)
            {
                return;
            }

            UpdateProceduralTextures();
        }

        /// <summary>
        /// Only one procedural rebuild runs at a time. A change made during a rebuild stays flagged
        /// until a later Update after that rebuild finishes.
        /// </summary>
        private void UpdateProceduralTextures()
        {
            if (mode == PaintMode.Paintshop)
            {
                // In the paintshop, pending invalidation is dropped and a counted rebuild is
                // released from the loading count.
                if (invalidMaterial)
                {
                    invalidMaterial = false;
                    if (processing)
                    {
                        VFactory.Loading--;
                    }
                    processing = false;
                }
            }
            else if (mode == PaintMode.Normal && invalidMaterial && substanceReference != null && !substanceReference.isProcessing && !processing)
            {
                // Update procedural material with procedural properties
                substanceReference.SetProceduralColor("Color", paintColor);
                substanceReference.SetProceduralFloat("Metallic", metallic);
                substanceReference.SetProceduralFloat("Roughness", roughness);

                substanceReference.SetProceduralTexture("WorldSpaceNormal", this.worldSpaceNormal);
                substanceReference.SetProceduralTexture("PositionY", this.positionY);
                substanceReference.SetProceduralColor("DirtColor", this.Dirtcolor);
                substanceReference.SetProceduralFloat("DirtLevel", Dirt);
                substanceReference.SetProceduralFloat("WearLevel", Wear);
                // The component's serial is used as the random seed, so rebuilds of the same cover
                // use the same seed.
                substanceReference.SetProceduralFloat("$randomseed", serial);

                // This counts the rebuild. The block below undoes the count once isProcessing
                // turns false.
                VFactory.Loading++;
                substanceReference.RebuildTextures();

                invalidMaterial = false;
                processing = true;
            }

            if (substanceReference != null)
            {
                if (!substanceReference.isProcessing)
                {
                    if (processing)
                    {
                        processing = false;
                        VFactory.Loading--;
                    }
                }
            }
        }

        void FixedUpdate()
        {
            if (!inited)
            {
                return;
            }

            // timeScale is 1 at a 60 Hz fixed step, so lift scales with the step length.
            float timeScale = Time.fixedDeltaTime * 60f;

            if (type != CoverType.leather)
            {
                // Downforce
                if (car != null)
                {
                    if (inited && car.IsGrounded && downForce > 0 && !car.IsUpside && car.speed > VFactory.minAerodynamicSpeed)
                    {
                        // Lift grows with the square of speed. For example, downForce 10, speed
                        // 30, modifier 1, aerodynamicFactor 1 at 60 Hz give 10 * 900 * 0.002 = 18,
                        // capped at 800. It pushes along the cover's negative up axis at the
                        // cover's position.
                        lift = Mathf.Clamp(downForce * car.speed * car.speed * modifier * VFactory.aerodynamicFactor * 0.002f * timeScale, 0, maxDownForce);
                        car.RigidBody.AddForceAtPosition(-lift * transform.up, transform.position);
                    }
                }
            }
        }

        protected override void InternalCommand(InternalCommandType command)
        {
            switch (command)
            {
                case InternalCommandType.Paint:
                    // Paint makes the current colour the new baseline and zeroes the saved dirt
                    // and wear, so leaving the paintshop gives a clean, unworn cover.
                    if (type != CoverType.leather)
                    {
                        initialColor = paintColor;
                    }

                    initialDirt = 0;
                    initialWear = 0;
                    SetColor();
                    break;

                case InternalCommandType.Clean:
                    Dirt = 0;
                    break;

                case InternalCommandType.UpdateMaterials:
                    Stats stats = (Stats)car.Get("Stats", "Root");

                    if (stats != null)
                    {
                        // Stats values below 0.001 are ignored. Larger ones are added, and the
                        // setters clamp the total to 0..1 and flag a rebuild.
                        if (stats.Dirt >= 0.001f)
                        {
                            Dirt += stats.Dirt;
                        }

                        if (stats.Wear >= 0.001f)
                        {
                            Wear += stats.Wear;
                        }
                    }

                    break;
            }
        }

        public override void SetProp(VProp newProp)
        {
            try
            {
                base.SetProp(newProp);

                // The property setters are used here, so values get clamped and the material
                // flagged. Keys that are missing keep the current values.
                PaintColor = newProp.GetColor("Paintcolor", PaintColor);
                Dirtcolor = newProp.GetColor("Dirtcolor", Dirtcolor);

                Dirt = newProp.GetFloat("Dirt", Dirt);
                Wear = newProp.GetFloat("Wear", Wear);
            }
            catch
            {
            }
        }

        public override VProp GetProp()
        {
            VProp vProp = base.GetProp();

            vProp.SetColor("Paintcolor", PaintColor);
            vProp.SetColor("Dirtcolor", Dirtcolor);

            vProp.SetFloat("Dirt", dirt);
            vProp.SetFloat("Wear", wear);

            return vProp;
        }

        public override string GetDetailedInfo(string str)
        {
            // Looks up the label keyed by the cover type name.
            str = str.Replace("[material]", GetLabelForDetailedInfo(string.Format("material.{0}", type.ToString())));

            return str;
        }

        #endregion Methods
    }
}
