/*
 * Keeps a vehicle's cargo as a list of item names plus mass and space figures, and carries them
 * through property sets. GetProp joins the items with commas under "cargoContent", and SetProp
 * splits that string back into a list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Cargo : VComp
    {
        #region private variables

        private List<string> cargoContent = new List<string>();

        #endregion private variables

        #region public variables

        public float cargoSpaceUsed;
        public float cargoMass;

        public float cargoMassCapacity;
        public float cargoSpaceCapacity;

        #endregion public variables

        /// <summary>
        /// Empties the item list and zeroes mass and space used. The capacities are left unchanged.
        /// </summary>
        public void ClearCargo()
        {
            cargoContent.Clear();
            cargoMass = 0;
            cargoSpaceUsed = 0;
        }

        /// <summary>
        /// Only appends the name. cargoMass and cargoSpaceUsed are not changed here.
        /// </summary>
        public void AddItem(string item)
        {
            cargoContent.Add(item);
        }

        /// <summary>
        /// Returns a new array, so callers cannot alter the internal list through it.
        /// </summary>
        public string[] GetContent()
        {
            return cargoContent.ToArray();
        }

        public override void SetProp(VProp newProp)
        {
            try
            {
                base.SetProp(newProp);

                string ln = newProp.GetString("cargoContent", string.Empty);

                // An empty stored string means no cargo, because splitting "" would yield one
                // empty item.
                if (ln.Length == 0)
                {
                    cargoContent.Clear();
                }
                else
                {
                    cargoContent = new List<string>(ln.Split(','));
                }

                // Missing keys fall back to the current values, so mass and space are kept when
                // they are absent.
                cargoMass = newProp.GetFloat("cargoMass", cargoMass);
                cargoSpaceUsed = newProp.GetFloat("cargoSpaceUsed", cargoSpaceUsed);
            }
            catch
            {
            }
        }

        public override VProp GetProp()
        {
            VProp vProp = base.GetProp();

            string c = string.Join(",", cargoContent.ToArray());

            vProp.SetString("cargoContent", c);
            vProp.SetFloat("cargoMass", cargoMass);
            vProp.SetFloat("cargoSpaceUsed", cargoSpaceUsed);
            return vProp;
        }
    }
}
