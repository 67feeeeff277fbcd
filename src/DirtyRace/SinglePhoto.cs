/*
 * Shows one car at a time on a podium, switching between a high and a low camera for photos. Init
 * builds every car with GetCar, parents them inactive under cars, then shows the first one. In
 * Update, each Space press flips the camera. Every second press, the one that returns to the high
 * camera, also moves on to the next car, wrapping back to the first.
 */
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class SinglePhoto : MonoBehaviour
    {
        public Transform podium;
        public Transform cars;
        /// <summary>
        /// Index into carlist of the car currently shown on the podium.
        /// </summary>
        private int carIndex = 0;
        public Camera highCam;
        public Camera lowCam;
        /// <summary>
        /// True while the high camera is the active one; it also marks when Space should advance to
        /// the next car.
        /// </summary>
        private bool high = false;

		private CarLogic[] carlist = new CarLogic[11];

        private string[] carnames = new string[]{"Narnoo_BigBlock", "Buthanbang_pickup_new", "Magura_new2", "Walea", "Kanji_SE_new2", "Wanja", "Panania_V8Racer", "Camira_forest_d", "Wanja_pickup_tuned", "Kanji_paige_d", "JinguEuroaR"}; 

        // Use this for initialization
        private void Start()
        {
            Init();
        }

        private void Init()
        {
            for(int i=0; i<carnames.Length; i++)
            {
                CarLogic c = GetCar(carnames[i]);
                c.transform.SetParent(cars);
                c.gameObject.SetActive(false);
                carlist[i] = c;
            }
            // Init sets the flag without touching the cameras, so they keep whatever enabled state
            // they start with until the first Space press.
            high = true;
            ShowActiveCar();
        }

        // Update is called once per frame
        private void Update()
        {
            // From the start the sequence is: car 0 on the high camera, Space gives car 0 on the
            // low camera, and Space again gives car 1 on the high camera.
            if(Input.GetKeyDown("space"))
            {
                high = !high;
                highCam.enabled = high;
                lowCam.enabled = !high;

                if(high)
                {
                    // Wraps around: with 11 cars, index 10 goes back to 0.
                    carIndex = carIndex < carlist.Length-1 ? carIndex + 1 : 0;
                    ShowActiveCar();
                }
            }
        }

        private void ShowActiveCar()
        {
            // Every car is hidden first, so the previously shown car disappears before the new one
            // is placed and shown.
            foreach(CarLogic car in carlist)
            {
                car.gameObject.SetActive(false);
            }
            carlist[carIndex].transform.position = podium.position;
            carlist[carIndex].transform.rotation = podium.rotation;
            // Every car shown gets the same fixed steering value.
            carlist[carIndex].SteerAngle = -0.35f;
            carlist[carIndex].gameObject.SetActive(true);
        }

        /// <summary>
        /// Same construction as GroupPhoto.GetCar: it logs a failed blueprint load but still
        /// initialises and returns the car.
        /// </summary>
        public static CarLogic GetCar(string carName)
        {
            GameObject car = new GameObject(carName);
            GameObject root = new GameObject("Root");
            root.transform.SetParent(car.transform);
            GameObject frameMount = new GameObject("FrameMount");
            frameMount.transform.SetParent(root.transform);

            CarLogic cl = car.AddComponent<CarLogic>();

            cl.Name = carName;
            cl.Model = carName;
            cl.damageSystem = car.AddComponent<DamageSystem>();
            
            if(!VFactory.Instance.LoadFromBlueprint(carName, cl))
            {
                Debug.LogError("Load blueprint failed: " + carName);
            }

            cl.Init();

            return cl;
        }
    }
}
