/*
 * Runs the intro scene: shows the player's name in capitals and reveals the continue button once
 * the animator reaches its end state.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;
using System;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class GameIntro : MonoBehaviour
    {
        public Text playerName;
        public GameObject button;
        public Canvas canvas;
        public Animator animator;

        void Start()
        {
            if (canvas != null) {
                canvas.worldCamera = Camera.main;
            }

            playerName.text = GM.Instance.Player.Name.ToUpper();

            button.SetActive(false);
        }

        void Update()
        {
            if (animator != null && button != null) {
                AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
                if (info.fullPathHash == Animator.StringToHash("Base Layer.IntroEnd")) {
                    button.SetActive(true);
                }
            }

            // Input.anyKey stays true while any key is held, so a "Next" UI event is sent every
            // frame the key is down, even before the button appears.
            if (Input.anyKey) {
                GM.Instance.Event(GameEventType.UI, "Next", string.Empty, 0.0f);
            }
        }
    }
}
