/*
 * Plays the title screen fade-in by sampling animation curves over a normalized time. The curves
 * drive the background and logo alpha, the logo scale, and the title alpha. The start button and
 * its text effects use the title curve shifted to appear slightly later.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{

    public class GameLogo : MonoBehaviour
    {
        public Image background;
        public Image logo;
        public Image titleBg;
        public Image title;
        public Image startButton;
        public Text startText;
        public LocalizedText version;

        public float animationLength;
        public AnimationCurve bgAlpha;
        public AnimationCurve logoAlpha;
        public AnimationCurve logoScale;
        public AnimationCurve titleAlpha;

        private float time = 0;

        private Shadow startTextShadow;
        private Outline startTextOutline;

        void Start()
        {
            // The start text needs both Shadow and Outline components, since Update writes to them
            // every frame.
            startTextShadow = startText.gameObject.GetComponent<Shadow>();
            startTextOutline = startText.gameObject.GetComponent<Outline>();
        }

        void Update()
        {
            time += Time.deltaTime;
            // Time is normalized by animationLength, so the curves work in 0–1 units: with a
            // 5-second length, t reaches 1 after 5 seconds.
            float t = time / animationLength;

            background.color = new Color(1, 1, 1, bgAlpha.Evaluate(t));
            logo.color = new Color(logo.color.r, logo.color.g, logo.color.b, logoAlpha.Evaluate(t));
            logo.rectTransform.localScale = new Vector2(logoScale.Evaluate(t), logoScale.Evaluate(t));

            titleBg.color = new Color(1, 1, 1, titleAlpha.Evaluate(t));
            title.color = new Color(1, 1, 1, titleAlpha.Evaluate(t));

            // Sampling 0.26 earlier delays the start button behind the title: with a 5-second
            // animation it fades in 1.3 seconds later.
            float alpha = titleAlpha.Evaluate(t - 0.26f);
            startButton.color = new Color(1, 1, 1, alpha);
            startText.color = new Color(1, 1, 1, alpha);

            // The shadow follows the button at 23% of its alpha, and the grey outline fades with
            // the button.
            startTextShadow.effectColor = new Color(0, 0, 0, alpha * 0.23f);
            startTextOutline.effectColor = new Color(0.38f, 0.38f, 0.38f, alpha);

            version.color = new Color(version.color.r, version.color.g, version.color.b, titleAlpha.Evaluate(t));
        }
    }
}
