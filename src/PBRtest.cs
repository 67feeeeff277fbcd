/*
 * Sets up three cars from one prefab for side-by-side comparison. Two clones are placed left of
 * the original, and each car gets the procedural material loaded from Resources. Each material's
 * inputs then get their own body colour, dirt, rust, wear and stripe pattern before its textures
 * are regenerated.
 */
using UnityEngine;

public class PBRtest : MonoBehaviour {

    /// <summary>
    /// Template and first car; it keeps its own position while the clones go to x = -2.5 and x =
    /// -5.
    /// </summary>
    public GameObject car;
    private GameObject car2;
    private GameObject car3;

	// Use this for initialization
	void Start () {
        

        // Clones take this object's rotation rather than car's own.
        car2 = Instantiate(car, new Vector3(-2.5f, 0, 0), this.transform.rotation);
        car3 = Instantiate(car, new Vector3(-5, 0, 0), this.transform.rotation);

        // Reading material back below gives each renderer its own instance of the shared asset, so
        // the three cars can hold different settings.
        car.GetComponent<MeshRenderer>().material = Resources.Load<ProceduralMaterial>("pbr");
        car2.GetComponent<MeshRenderer>().material = Resources.Load<ProceduralMaterial>("pbr");
        car3.GetComponent<MeshRenderer>().material = Resources.Load<ProceduralMaterial>("pbr");

        // These casts hold only while the asset loaded as pbr is a ProceduralMaterial.
        ProceduralMaterial mat1 = (ProceduralMaterial)car.GetComponent<MeshRenderer>().material;
        ProceduralMaterial mat2 = (ProceduralMaterial)car2.GetComponent<MeshRenderer>().material;
        ProceduralMaterial mat3 = (ProceduralMaterial)car3.GetComponent<MeshRenderer>().material;

        // Red body with white stripes, light dirt, heavy rust and moderate wear; stripes 2 and 8
        // on.
        mat1.SetProceduralColor("BodyColor", Color.red);
        mat1.SetProceduralColor("StripeColor", Color.white);
        mat1.SetProceduralColor("DirtColor", Color.black);
        mat1.SetProceduralFloat("DirtLevel", 0.3f);
        mat1.SetProceduralFloat("RustLevel", 0.9f);
        mat1.SetProceduralFloat("WearLevel", 0.4f);
        mat1.SetProceduralBoolean("Stripe1", false);
        mat1.SetProceduralBoolean("Stripe2", true);
        mat1.SetProceduralBoolean("Stripe3", false);
        mat1.SetProceduralBoolean("Stripe4", false);
        mat1.SetProceduralBoolean("Stripe5", false);
        mat1.SetProceduralBoolean("Stripe6", false);
        mat1.SetProceduralBoolean("Stripe7", false);
        mat1.SetProceduralBoolean("Stripe8", true);
        // Regenerates this material's textures from the inputs set above.
        mat1.RebuildTextures();

        // Blue body with grey stripes, heavy dirt, light rust and no wear; only stripe 7 on.
        mat2.SetProceduralColor("BodyColor", Color.blue);
        mat2.SetProceduralColor("StripeColor", Color.gray);
        mat2.SetProceduralColor("DirtColor", Color.black);
        mat2.SetProceduralFloat("DirtLevel", 0.7f);
        mat2.SetProceduralFloat("RustLevel", 0.3f);
        mat2.SetProceduralFloat("WearLevel", 0.0f);
        mat2.SetProceduralBoolean("Stripe1", false);
        mat2.SetProceduralBoolean("Stripe2", false);
        mat2.SetProceduralBoolean("Stripe3", false);
        mat2.SetProceduralBoolean("Stripe4", false);
        mat2.SetProceduralBoolean("Stripe5", false);
        mat2.SetProceduralBoolean("Stripe6", false);
        mat2.SetProceduralBoolean("Stripe7", true);
        mat2.SetProceduralBoolean("Stripe8", false);
        // Each material needs its own rebuild after its inputs change.
        mat2.RebuildTextures();

        // Yellow body with black stripes and no dirt, rust or wear; stripes 1 and 5 on.
        mat3.SetProceduralColor("BodyColor", Color.yellow);
        mat3.SetProceduralColor("StripeColor", Color.black);
        mat3.SetProceduralColor("DirtColor", Color.black);
        mat3.SetProceduralFloat("DirtLevel", 0.0f);
        mat3.SetProceduralFloat("RustLevel", 0.0f);
        mat3.SetProceduralFloat("WearLevel", 0.0f);
        mat3.SetProceduralBoolean("Stripe1", true);
        mat3.SetProceduralBoolean("Stripe2", false);
        mat3.SetProceduralBoolean("Stripe3", false);
        mat3.SetProceduralBoolean("Stripe4", false);
        mat3.SetProceduralBoolean("Stripe5", true);
        mat3.SetProceduralBoolean("Stripe6", false);
        mat3.SetProceduralBoolean("Stripe7", false);
        mat3.SetProceduralBoolean("Stripe8", false);
        mat3.RebuildTextures();
    }
}
