/*
 * Records five checklist toggles and, when confirmed, reports the ticked ones as a single CAR
 * "Check" event whose data is a comma-separated list. Each toggle handler stores its flag and
 * plays a click sound if an AudioManager instance was found in Awake.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace {
    public class NotepadChecklist : MonoBehaviour {

        private bool hull;
        private bool power;
        private bool drive;
        private bool electric;
        private bool cooling;
        private AudioManager audiomanager;
        /// <summary>
        /// Flags start false here only; deactivating the panel does not reset them, so they keep
        /// their values while the component lives.
        /// </summary>
        private void Awake() {
            hull = false;
            power = false;
            drive = false;
            electric = false;
            cooling = false;
            audiomanager = AudioManager.Instance;
        }
        /// <summary>
        /// With flag true, names are joined in fixed order hull, power, drive, electric, cooling;
        /// e.g. power and cooling ticked give "power,cooling". No event is sent when nothing is
        /// ticked, and the panel deactivates either way.
        /// </summary>
        public void OnCheck(bool flag) {
            if (flag) {
                string data = string.Empty;
                if (hull) {
                    data = "hull";
                }
                if (power) {
                    data += ((data.Length > 0) ? ",power" : "power");
                }
                if (drive) {
                    data += ((data.Length > 0) ? ",drive" : "drive");
                }
                if (electric) {
                    data += ((data.Length > 0) ? ",electric" : "electric");
                }
                if (cooling) {
                    data += ((data.Length > 0) ? ",cooling" : "cooling");
                }
                if (data.Length > 0) {
                    GM.Instance.Event(GameEventType.CAR,"Check",data);
                }
            }
            gameObject.SetActive(false);
        }
        /// <summary>
        /// Each toggle handler stores its new value and plays the same click sound.
        /// </summary>
        public void OnHullValueChanged(bool flag) {
            hull = flag;
            if (audiomanager != null) {
                audiomanager.PlaySound("sfx.ui.whiteClick");
            }
        }
        public void OnPowerValueChanged(bool flag) {
            power = flag;
            if (audiomanager != null) {
                audiomanager.PlaySound("sfx.ui.whiteClick");
            }
        }
        public void OnDriveValueChanged(bool flag) {
            drive = flag;
            if (audiomanager != null) {
                audiomanager.PlaySound("sfx.ui.whiteClick");
            }
        }
        public void OnElectricValueChanged(bool flag) {
            electric = flag;
            if (audiomanager != null) {
                audiomanager.PlaySound("sfx.ui.whiteClick");
            }
        }
        /// <summary>
        /// Sets the cooling flag used by OnCheck.
        /// </summary>
        public void OnCollingValueChanged(bool flag) {
            cooling = flag;
            if (audiomanager != null) {
                audiomanager.PlaySound("sfx.ui.whiteClick");
            }
        }
    }
}
