/*
 * Queues unlock notices from GM UI events and shows them one after another in an animated panel.
 * Each notice stays up for displayTime seconds before the next is dequeued. Once the queue is
 * empty, the panel is closed through the animator's "Open" flag. After the animator reaches its
 * "Closed" state, the component destroys its own GameObject, so it shows one batch of notices at
 * most.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class UnlockMessage : MonoBehaviour
    {

        public float displayTime = 4.5f;
        public Image icon;
        public LocalizedText text;
        public Animator anim;

        public Sprite backyardIcon;
        public Sprite imalonaIcon;
        public Sprite guttaIcon;
        public Sprite yanaginForestIcon;
        public Sprite mountYanaginIcon;

        public Sprite bulletRunIcon;
        public Sprite boodjaLake400Icon;
        public Sprite boodjaLake800Icon;
        public Sprite boodjaLake1600Icon;
        public Sprite doogaMineIcon;

        public Sprite skillIcon;

        /// <summary>
        /// Raw unlock strings, each a comma-separated list of localisation keys; the first key
        /// picks the icon and the wording.
        /// </summary>
        private System.Collections.Generic.Queue<string> unlocks = new System.Collections.Generic.Queue<string>();
        /// <summary>
        /// Time.time at which the current notice ends; 0 means no notice has been shown yet.
        /// </summary>
        private float time;

        private void Awake()
        {
            if(anim == null) Debug.LogError("Animator not found");
            if(icon == null) Debug.LogError("icon not found");
            if(text == null) Debug.LogError("text not found");
            if(backyardIcon == null) Debug.LogError("backyardIcon not found");
            if(imalonaIcon == null) Debug.LogError("imalonaIcon not found");
            if(bulletRunIcon == null) Debug.LogError("bulletRunIcon not found");
            if(boodjaLake400Icon == null) Debug.LogError("boodjaLake400Icon not found");
            if(boodjaLake800Icon == null) Debug.LogError("boodjaLake800Icon not found");
            if(boodjaLake1600Icon == null) Debug.LogError("boodjaLake1600Icon not found");
            if(doogaMineIcon == null) Debug.LogError("doogaMineIcon not found");
            if(guttaIcon == null) Debug.LogError("guttaIcon not found");
            if(yanaginForestIcon == null) Debug.LogError("yanaginForestIcon not found");
            if(mountYanaginIcon == null) Debug.LogError("mountYanaginIcon not found");
            if(skillIcon == null) Debug.LogError("skillIcon not found");
        }

        private void OnEnable()
        {
            GM.OnUIEvent += ProcessUIEvent;
        }

        private void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
        }

        public void ProcessUIEvent(string eventName, string data)
        {
            if(eventName == "unlocked_race")
            {
                unlocks.Enqueue(data);
            }
            else if(eventName == "unlocked_race_sfx")
            {
                AudioManager.Instance.PlaySound("sfx.race.unlock");
            }
        }

        private void Update()
        {
            // Idle until the first notice arrives; after that the deadline path below handles
            // everything.
            if(time == 0)
            {
                if(unlocks.Count > 0)
                {
                    Show();
                }
            }    
            else if(Time.time > time)
            {
                // A notice queued while the panel is closing is still shown, because Show runs
                // again before any destroy check.
                if(unlocks.Count > 0)
                {
                    Show();
                }
                else
                {
                    Hide();
                }
                // The deadline stays in the past, so this check repeats every frame until the
                // animator reports "Closed".
                if(unlocks.Count == 0)
                {
                    if(anim.GetCurrentAnimatorStateInfo(0).IsName("Closed"))
                    {
                        Destroy(this.gameObject);
                    }
                }
            }
        }

        private void Show()
        {
            string unlocked = unlocks.Dequeue();
            string[] codes = unlocked.Split(',');
            // An unrecognised first key leaves the previous sprite on the icon.
            switch(codes[0])
            {
                case "race.Redland.name":
                icon.sprite = backyardIcon;
                break;
                case "race.Imalona.name":
                icon.sprite = imalonaIcon;
                break;
                case "race.Gutta.name":
                icon.sprite = guttaIcon;
                break;
                case "race.Yanagin.name":
                icon.sprite = yanaginForestIcon;
                break;
                case "race.MountYanagin.name":
                icon.sprite = mountYanaginIcon;
                break;
                case "race.DoogaMine.name":
                icon.sprite = doogaMineIcon;
                break;
                case "race.BulletRun.name":
                icon.sprite = bulletRunIcon;
                break;
                case "race.BoodjaLake400.name":
                icon.sprite = boodjaLake400Icon;
                break;
                case "race.BoodjaLake800.name":
                icon.sprite = boodjaLake800Icon;
                break;
                case "race.BoodjaLake1600.name":
                icon.sprite = boodjaLake1600Icon;
                break;
                case "common.playerinfo.amateur":
                case "common.playerinfo.pro":
                case "common.playerinfo.revhead":
                icon.sprite = skillIcon;
                break;
            }
            icon.SetNativeSize();

            // Race keys need a second comma-separated key, which becomes the second line of the
            // message parameter; other keys are used directly as the message key, with no
            // parameter.
            if(codes[0].StartsWith("race"))
            {
                text.param = codes[0].i18n() + "\n" + codes[1].i18n() + "\n";
                text.Key = "message.unlocked_race";
            }
            else
            {
                text.param = null;
                text.Key = codes[0];
            }

            time = Time.time + displayTime;
            int id = Animator.StringToHash("Open");
            // The event's last argument is 0 when the panel is already open and 0.7 when it is
            // about to open.
            GM.Instance.Event(GameEventType.UI, "unlocked_race_sfx", string.Empty, anim.GetBool(id) ? 0.0f : 0.7f);
            anim.SetBool(id, true);
        }

        private void Hide()
        {
            // Clears the "Open" flag only when it is set.
            int id = Animator.StringToHash("Open");
            if(anim.GetBool(id))
            {
                anim.SetBool(id, false);
            }
        }
    }
}
