/*
 * Builds eleven cars from their blueprint names when the scene starts and lines them up for a
 * group shot. Each car is placed on the slot transform with the same index and put under the
 * shared cars parent. GetCar assembles each car and is repeated verbatim in SinglePhoto.
 */
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class GroupPhoto : MonoBehaviour
    {
        public Transform cars;
        public Transform[] slots = new Transform[11];
        private CarLogic[] carlist = new CarLogic[11];

        /// <summary>
        /// Each name is used both as the new GameObject's name and as the blueprint key, and its
        /// index picks the slot it stands on.
        /// </summary>
        private string[] carnames = new string[]{"Narnoo_BigBlock", "Buthanbang_pickup_new", "Magura_new2", "Walea", "Kanji_SE_new2", "Wanja", "Panania_V8Racer", "Camira_forest_d", "Wanja_pickup_tuned", "Kanji_paige_d", "JinguEuroaR"}; 

    // Use this for initialization
        private void Start()
        {
            for(int i=0; i<carnames.Length; i++)
            {
                CarLogic c = GetCar(carnames[i]);
                c.transform.position = slots[i].position;
                c.transform.rotation = slots[i].rotation;
                c.transform.SetParent(cars);
                carlist[i] = c;
            }
        }

        /// <summary>
        /// Creates the car object with a Root child and a FrameMount grandchild, then adds CarLogic
        /// and a DamageSystem before loading the blueprint.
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
            
            // A failed load is only logged, so Init still runs and a partly set-up car is still
            // returned.
            if(!VFactory.Instance.LoadFromBlueprint(carName, cl))
            {
                Debug.LogError("Load blueprint failed: " + carName);
            }

            cl.Init();

            return cl;
        }
    }
}
