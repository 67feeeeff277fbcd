/*
 * The panel picks a car color for the ServiceIcon two levels up. A slider picks a hue color from a
 * gradient, and a crosshair on a palette blends it toward white along x and toward black along y.
 * Every frame the result goes to the body or the stripe color, depending on bodyMode, and the icon
 * is updated. OnEnable first places the slider and crosshair from the current color's HSV.
 */
using UnityEngine;
using UnityEngine.UI;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
public class PaintPanel : MonoBehaviour {

	void Awake()
	{
		// just to see if it is bodypaint or stripe
		if(gameObject.name == "BodyPaintPanel")
		{
			bodyMode = true;
		}


	}

	void OnEnable()
	{
		// The panel must sit two levels below the object that carries the ServiceIcon.
		serviceicon = gameObject.transform.parent.parent.gameObject.GetComponent<ServiceIcon>();

		SetCrosshairInitialPosition();
	}
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	
	
			float sliderRatio = colorSlider.value;
		
			sliderColor = gradient.Evaluate(sliderRatio);
		
			colorPalette.color = sliderColor;
		

		GetFinalColor();

			
	}

	/// <summary>
	/// For example, x 0.5 gives the color halfway between white and the slider color, and y 0
	/// always gives black.
	/// </summary>
	void GetFinalColor()
	{
		// whiteness
		Color bodycolor = Color.Lerp(Color.white, sliderColor, crossHairHorizontalPos);//x-axis

		// blackness
		bodycolor = Color.Lerp(Color.black, bodycolor, crossHairVerticalPos);//y-axis

		if(bodyMode == true)
		{
			serviceicon.bodyColor = bodycolor;
		}
		else
		{
			serviceicon.stripeColor = bodycolor;
		}

		serviceicon.UpdateValue();

	}



	
	/// <summary>
	/// Hue sets the slider, saturation sets x and value sets y within the palette rectangle.
	/// </summary>
	void SetCrosshairInitialPosition()
	{
		float hue = 0;
		float saturation = 0;
		float value = 0;
		Color ic;

		if(bodyMode == true)
		{
			ic = serviceicon.bodyColor;
		}
		else
		{
			ic = serviceicon.stripeColor;
		}
		Color.RGBToHSV(ic, out hue, out saturation, out value);

		colorSlider.value = hue;

		Rect colorpalettewr = ColorPaletteWorldRect();
		
		Vector2 vr;
		vr.x = colorpalettewr.xMin + (colorpalettewr.xMax - colorpalettewr.xMin) * saturation;
		vr.y = colorpalettewr.yMin + (colorpalettewr.yMax - colorpalettewr.yMin) * value;
		crossHair.transform.position = vr;


		// The normalized positions are recomputed from the placed transform before the next Update
		// reads them.
		UpdateCrosshairPos();
		
		
	}



	void UpdateCrosshairPos()
	{
		Rect colorpalettewr = ColorPaletteWorldRect();

		float x = crossHair.transform.position.x - colorpalettewr.xMin;
		float y = crossHair.transform.position.y - colorpalettewr.yMin;
		
		
		// These are 0 to 1 while the crosshair is inside the palette. OnMouseClick does not clamp,
		// unlike OnMouseDrag.
		crossHairHorizontalPos = x / colorpalettewr.width; //.x
		crossHairVerticalPos = y / colorpalettewr.height; //.y 
	}
	
	public void OnMouseClick()
	{
		crossHair.transform.position = Input.mousePosition;
		UpdateCrosshairPos();
		
	}

	public void OnMouseDrag()
	{
		Rect pr = ColorPaletteWorldRect();
		
		Vector3 cp = Input.mousePosition;
		// A drag outside the palette pins the crosshair to the nearest edge.
		if(!pr.Contains(cp))
		{
			cp.x = Mathf.Max(cp.x, pr.xMin);
			cp.x = Mathf.Min(cp.x, pr.xMax);
			cp.y = Mathf.Max(cp.y, pr.yMin);
			cp.y = Mathf.Min(cp.y, pr.yMax);
		}
		crossHair.transform.position = cp;
		UpdateCrosshairPos();

	}
	
	
	Rect ColorPaletteWorldRect()
	{
		RectTransform rt = colorPalette.rectTransform;
		Vector3[] corners = new Vector3[4];
		rt.GetWorldCorners(corners);
		// GetWorldCorners gives bottom-left at index 0 and top-right at index 2, which yields the
		// origin and the size.
		Rect r = new Rect(corners[0], corners[2] - corners[0]);

		return r;
	}



	public ColorPickerImage colorPalette;
	public Gradient gradient;
    public Slider colorSlider;
	public Image crossHair;
	public bool bodyMode;

	Color sliderColor;
	float crossHairHorizontalPos;
	float crossHairVerticalPos;
    ServiceIcon serviceicon;




}
}
