/*
 * Drives a car's two brake lights. While the car's brake value is above zero, both lights get a
 * fixed intensity and both lens flares get a brightness that falls with the square root of their
 * distance to the active camera, all scaled by a 0–1 modifier. Otherwise every flare and light is
 * set to zero.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace {
  public class Breaklight : MonoBehaviour {
    public Vehicle.CarLogic car;

    public LensFlare leftFlare;
    public LensFlare rightFlare;


    public Light leftLight;
    public Light rightLight;

    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float modifier = 1.0f;

    private float flareBrightness = 7.0f;
    private float lightIntensity = 1.0f;

    public float Modifier {
      get { return modifier; }
      set { modifier = value; }
    }

    void Awake() {
    }
    void Update() {
      if (car.brake > 0f) {
        Vector3 camPos = CameraManager.Instance.ActiveCamera.transform.position;
        float distanceCompensation = 1.0f;
        // A camera at the world origin skips the compensation and keeps the divisor at 1.
        if (camPos != Vector3.zero)
          distanceCompensation =
            Mathf.Sqrt(Vector3.Distance(leftFlare.transform.position, camPos));
        // A flare 16 units from the camera gets a divisor of 4, so with modifier 1 its brightness
        // is 7 / 4 = 1.75.
        leftFlare.brightness = flareBrightness / distanceCompensation * modifier;

        if (camPos != Vector3.zero)
          distanceCompensation =
            Mathf.Sqrt(Vector3.Distance(rightFlare.transform.position, camPos));
        rightFlare.brightness = flareBrightness / distanceCompensation * modifier;

        leftLight.intensity = lightIntensity * modifier;
        rightLight.intensity = lightIntensity * modifier;
      } else {
        leftFlare.brightness = 0.0f;
        rightFlare.brightness = 0.0f;

        leftLight.intensity = 0.0f;
        rightLight.intensity = 0.0f;
      }
    }
  }
}
