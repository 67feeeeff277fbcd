/*
 * Drives the start-tree lights by setting _EmissionColor on assigned materials when GM raises race
 * events. Ready clears everything and lights pre-stage, Accepted lights stage, Countdown lights
 * the 3, 2 or 1 pair, Start lights green, and a jump start turns one side's green off and its red
 * on. Disabling unsubscribes and darkens every light. Since the materials themselves are changed,
 * every renderer sharing one shows the same state.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class XmasTree : MonoBehaviour
    {
        public Material preStageL;
        public Material preStageR;
        public Material stageL;
        public Material stageR;

        public Material threeL;
        public Material threeR;

        public Material twoL;
        public Material twoR;

        public Material oneL;
        public Material oneR;

        public Material greenL;
        public Material greenR;

        public Material redL;
        public Material redR;

        /// <summary>
        /// Set in Awake; off is a near-black emission rather than pure black.
        /// </summary>
        private Color amberEmission;
        private Color greenEmission;
        private Color redEmission;
        private Color noEmission;

        private void Awake()
        {
            amberEmission = new Color(1.0f, 0.65f, 0.0f, 1.0f);
            greenEmission = new Color(0.0f, 0.5f, 0.05f, 1.0f);
            redEmission = new Color(0.7f, 0.0f, 0.0f, 1.0f);
            noEmission = new Color(0.01f, 0.01f, 0.01f, 1.0f);
        }

        private void OnEnable()
        {
            GM.OnRaceEvent += ProcessRaceEvent;
        }

        private void OnDisable()
        {
            GM.OnRaceEvent -= ProcessRaceEvent;
            // Leaves every light dark so a disabled tree never keeps its last race state.
            TurnOffTheLights();
        }

        private void TurnOffTheLights()
        {
            // Each material is optional; unassigned ones are skipped here and in every event.
            if (preStageL != null)
            {
                preStageL.SetColor("_EmissionColor", noEmission);
            }
            if (preStageR != null)
            {
                preStageR.SetColor("_EmissionColor", noEmission);
            }
            if (stageL != null)
            {
                stageL.SetColor("_EmissionColor", noEmission);
            }
            if (stageR != null)
            {
                stageR.SetColor("_EmissionColor", noEmission);
            }

            if (threeL != null)
            {
                threeL.SetColor("_EmissionColor", noEmission);
            }
            if (threeR != null)
            {
                threeR.SetColor("_EmissionColor", noEmission);
            }

            if (twoL != null)
            {
                twoL.SetColor("_EmissionColor", noEmission);
            }
            if (twoR != null)
            {
                twoR.SetColor("_EmissionColor", noEmission);
            }

            if (oneL != null)
            {
                oneL.SetColor("_EmissionColor", noEmission);
            }
            if (oneR != null)
            {
                oneR.SetColor("_EmissionColor", noEmission);
            }

            if (greenL != null)
            {
                greenL.SetColor("_EmissionColor", noEmission);
            }
            if (greenR != null)
            {
                greenR.SetColor("_EmissionColor", noEmission);
            }

            if (redL != null)
            {
                redL.SetColor("_EmissionColor", noEmission);
            }
            if (redR != null)
            {
                redR.SetColor("_EmissionColor", noEmission);
            }
        }

        /// <summary>
        /// Only Ready resets; the other events just add lights, so each countdown lamp stays lit as
        /// the next one comes on.
        /// </summary>
        public void ProcessRaceEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "Ready":
                    TurnOffTheLights();
                    if (preStageL != null)
                    {
                        preStageL.SetColor("_EmissionColor", amberEmission);
                    }
                    if (preStageR != null)
                    {
                        preStageR.SetColor("_EmissionColor", amberEmission);
                    }
                    break;

                case "Accepted":
                    if (stageL != null)
                    {
                        stageL.SetColor("_EmissionColor", amberEmission);
                    }
                    if (stageR != null)
                    {
                        stageR.SetColor("_EmissionColor", amberEmission);
                    }
                    break;

                case "Countdown":
                    // Data other than "3", "2" or "1" lights nothing.
                    switch (data)
                    {
                        case "3":
                            if (threeR != null)
                            {
                                threeR.SetColor("_EmissionColor", amberEmission);
                            }
                            if (threeL != null)
                            {
                                threeL.SetColor("_EmissionColor", amberEmission);
                            }
                            break;
                        case "2":
                            if (twoR != null)
                            {
                                twoR.SetColor("_EmissionColor", amberEmission);
                            }
                            if (twoL != null)
                            {
                                twoL.SetColor("_EmissionColor", amberEmission);
                            }
                            break;
                        case "1":
                            if (oneR != null)
                            {
                                oneR.SetColor("_EmissionColor", amberEmission);
                            }
                            if (oneL != null)
                            {
                                oneL.SetColor("_EmissionColor", amberEmission);
                            }
                            break;
                    }
                    break;

                case "Start":
                    if (greenR != null)
                    {
                        greenR.SetColor("_EmissionColor", greenEmission);
                    }
                    if (greenL != null)
                    {
                        greenL.SetColor("_EmissionColor", greenEmission);
                    }
                    break;

                case "JumpStartL":
                    // Each jump start affects only its own side, so the other lane keeps its
                    // green.
                    if (greenL != null)
                    {
                        greenL.SetColor("_EmissionColor", noEmission);
                    }
                    if (redL != null)
                    {
                        redL.SetColor("_EmissionColor", redEmission);
                    }
                    break;

                case "JumpStartR":
                    if (greenR != null)
                    {
                        greenR.SetColor("_EmissionColor", noEmission);
                    }
                    if (redR != null)
                    {
                        redR.SetColor("_EmissionColor", redEmission);
                    }
                    break;
            }
        }
    }
}
