/*
 * Drives exhaust smoke, backfire particles and an exhaust idle sound from engine state, in two
 * variants: a single-outlet part and a manifold with right and left outlets. Init looks up the
 * car's Motor and Ignition through car.Get, copies the motor's idle clip into the local audio
 * sources, and clears inited if either part is missing; the per-frame update then only stops smoke
 * and returns. While motor.Power is above zero, each update sets emission rate, lifetime, speed
 * and alpha from car speed, Mixture and Power, sets pitch and volume from RPM, and slowly lowers
 * the wear modifier. The manifold also reads an ExhaustMidpipe, which can move its effect
 * positions, switch the left outlet on or off, and blend into its modifiers and performance rate.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class ExhaustInactive : VComp
    {
        /// <summary>
        /// Read only by GetDetailedInfo in this class: 1 is shown as "-", other values as a
        /// percentage offset from 1.
        /// </summary>
        public float performanceRate = 1f;
        public ParticleSystem smoke;
        public ParticleSystem backfire;
        /// <summary>
        /// Evaluated with the absolute car speed; the result divided by 50 becomes the smoke's
        /// start lifetime.
        /// </summary>
        public AnimationCurve smokeLifetime;
        public AudioSource idleSFX;
        /// <summary>
        /// Extra multiplier applied on top of the global sfxVolume for this part's idle sound.
        /// </summary>
        public float idleSfxOwnVolume = 1f;

        private Motor motor;
        private Ignition ignition;
        private float smokeColor;
        /// <summary>
        /// Cached emission module of smoke, set in Awake and refreshed in ResetEmission;
        /// FixedUpdate writes the emission rate through it.
        /// </summary>
        ParticleSystem.EmissionModule emission;

        /// <summary>
        /// Caches the emission module before the first FixedUpdate writes through it.
        /// </summary>
        void Awake()
        {
            if (smoke != null)
            {
                emission = smoke.emission;
                ResetEmission();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            ResetEmission();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            ResetEmission();
        }

        public override void Init()
        {
            base.Init();

            if (idleSFX != null)
            {
                // The clip is cleared first, so if the motor lookup fails it stays null and
                // FixedUpdate skips the whole sound block, which needs a non-null clip.
                idleSFX.clip = null;
            }

            if (inited == true)
            {
                motor = (Motor)car.Get("Motor");

                if (motor != null && idleSFX != null)
                {
                    idleSFX.clip = motor.idleSFX.clip;
                    // Play followed at once by Stop leaves the source stopped; FixedUpdate starts
                    // it later, only while the motor's own idle sound is playing.
                    idleSFX.Play();
                    idleSFX.Stop();
                }

                ignition = (Ignition)car.Get("Ignition");

                // Both parts are required: after the inited check FixedUpdate reads motor and
                // ignition without null checks.
                if (ignition == null || motor == null)
                {
                    inited = false;
                }
            }

            if (backfire != null)
            {
                // Integer Random.Range excludes its upper bound, so the seed is between 0 and
                // 4999.
                backfire.randomSeed = (uint)UnityEngine.Random.Range(0, 5000);
            }
            ResetEmission();
        }

        /// <summary>
        /// Acts only when smoke exists and is playing: zeroes min and max of a copy of
        /// rateOverTime, then stops the system. Calls when smoke is already stopped do nothing, so
        /// enable, disable, Init and Detach can all call it.
        /// </summary>
        public void ResetEmission()
        {
            if (smoke != null && smoke.isPlaying)
            {
                emission = smoke.emission;
                ParticleSystem.MinMaxCurve overtime = emission.rateOverTime;
                overtime.constantMax = 0;
                overtime.constantMin = 0;
                smoke.Stop();
            }
        }

        void FixedUpdate()
        {
            // Not initialised means motor or ignition may be null, so the only work done is
            // stopping any smoke that is still running.
            if (inited == false)
            {
                if (smoke != null && smoke.isPlaying)
                {
                    ResetEmission();
                }
                return;
            }

            if (motor.Power > 0)
            {
                // A backfire burst is played on each step in which the ignition reports
                // BackfireTrigger.
                if (backfire != null && ignition.BackfireTrigger)
                {
                    backfire.Play();
                }

                if (smoke != null)
                {
                    if (smoke.isStopped)
                    {
                        smoke.Play();
                    }

                    if (smoke.isPlaying)
                    {
                        // Absolute speed, so reversing produces the same smoke as driving forward
                        // at that speed.
                        float carSpeed = car.speed < 0 ? -car.speed : car.speed;
                        // Smoke shrinks as Power grows. Example: Mixture 0.8 and Power 0.25 give
                        // 0.8 × 0.75 = 0.6.
                        float emitAmount = motor.Mixture * (1 - motor.Power);

                        var epms = emission.rateOverTime;
                        // The rate rises from 100 to 200 per second as speed goes from 0 to 80 and
                        // is clamped above that. Example: speed 40 gives 150, times emitAmount 0.6
                        // = 90 particles per second.
                        epms.constantMin = epms.constantMax = Mathf.Lerp(100, 200, Mathf.Clamp01(carSpeed / 80)) * emitAmount;
                        emission.rateOverTime = epms;

                        ParticleSystem.MainModule ppms = smoke.main;
                        ppms.startLifetime = smokeLifetime.Evaluate(carSpeed) / 50;
                        ppms.startSpeed = emitAmount * 2;
                        // RGB stays fixed; alpha eases toward 0.615 × (1.05 − Power) by a
                        // deltaTime fraction per step, so it changes gradually. Example: Power
                        // 0.25 gives a target alpha of 0.492.
                        ppms.startColor = new Color(0.49f, 0.525f, 0.588f, Mathf.Lerp(ppms.startColor.color.a, 0.615f * (1.05f - motor.Power), Time.deltaTime));
                    }

                    if (idleSFX != null && idleSFX.clip != null)
                    {
                        AudioDistortionFilter adf = idleSFX.GetComponent<AudioDistortionFilter>();
                        if (adf != null)
                        {
                            // More wear means a lower modifier and more distortion. Example:
                            // modifier 1 gives 0.5, and modifier 0.5 gives 0.65.
                            adf.distortionLevel = 0.8f - modifier * 0.3f;
                        }

                        // Pitch goes from 0.4 at 0 RPM to 2.4 at MaxRPM. Example: half of MaxRPM
                        // gives 1.4.
                        idleSFX.pitch = 0.4f + (motor.RPM / motor.MaxRPM * 2f);
                        // The base is 0.1 + 0.45 × RPM ratio + 0.45 × Mixture, reaching 1.0 at
                        // full RPM with Mixture 1, then scaled by the global and own volumes.
                        idleSFX.volume = (0.1f + (motor.RPM / motor.MaxRPM * 0.45f + 0.45f * motor.Mixture)) * sfxVolume * idleSfxOwnVolume;
                        // Starts only while the motor's idle sound is playing, so this sound
                        // follows the motor's sound being switched on.
                        if (idleSFX.isPlaying == false && motor.idleSFX != null && motor.idleSFX.isPlaying == true)
                        {
                            idleSFX.Play();
                        }

                    }

                    if (IsWearAllowed)
                    {
                        // tick is post-incremented, so the test passes on ticks 0, 1000, 2000 and
                        // so on; each pass removes 0.0005 while modifier is still above maxDamage.
                        if (tick++ % 1000 == 0 && modifier > maxDamage)
                        {
                            modifier -= 5e-4f;
                        }
                    }
                }
            }
            else
            {
                // Power at or below zero stops the smoke and the idle sound; the next step with
                // positive Power restarts them.
                if (smoke.isPlaying)
                {
                    smoke.Stop();
                }

                if (idleSFX != null && idleSFX.isPlaying == true)
                {
                    idleSFX.Stop();
                }
            }
        }

        /// <summary>
        /// Sets a base volume and mutes at zero; while Power is positive, the next FixedUpdate
        /// overwrites the volume with the RPM-based value.
        /// </summary>
        public override void OnSFXVolumeChanged(float volume)
        {
            if (idleSFX != null)
            {
                idleSFX.volume = volume * idleSfxOwnVolume;
                idleSFX.mute = volume == 0;
            }
            
        }

        /// <summary>
        /// Smoke is reset only when the base detach succeeds; the base result is returned
        /// unchanged.
        /// </summary>
        public override bool Detach(Transform newParent = null, bool detachChilds = false)
        {
            if (base.Detach(newParent, detachChilds))
            {
                ResetEmission();
                return true;
            }

            return false;
        }

        public override string GetDetailedInfo(string str)
        {
            // Example: 1.15 is shown as "15%" and 0.9 as "-10%", rounded to whole numbers by F0.
            str = str.Replace("[performance]", performanceRate == 1f ? "-" : string.Format("{0:F0}%", (performanceRate - 1f) * 100));

            return str;
        }
    }

    /// <summary>
    /// Two-outlet variant: the right outlet is always driven, and the left one only when twin is
    /// true.
    /// </summary>
    public class ExhaustManifold : VComp
    {
        public Transform TipPositionR;
        public Transform TipPositionL;
        /// <summary>
        /// V6 and V8 set twin in Init; InternalCheckCompatibility also requires the motor to have
        /// the same distribution.
        /// </summary>
        public Motor.Distributions distribution;
        public float performanceRate = 1f;
        public ParticleSystem smokeR;
        public ParticleSystem smokeL;
        public ParticleSystem backfireR;
        public ParticleSystem backfireL;
        public AnimationCurve smokeLifetime;
        public AudioSource idleSFXR;
        public AudioSource idleSFXL;
        public float idleSfxOwnVolume = 1f;

        /// <summary>
        /// Computed in RecalculatePower from this part's performanceRate and the midpipe's rate.
        /// </summary>
        [HideInInspector] public float ExhaustSystemPerformanceRate = 1f;

        private Motor motor;
        private Ignition ignition;
        private float smokeColor;
        private ExhaustMidpipe midpipe;
        /// <summary>
        /// Blend of this part's modifier and the midpipe's, used for sound distortion; recomputed
        /// by RecalculateModifiers and RepositionEffects.
        /// </summary>
        private float accumulatedModifier = 1f;
        ParticleSystem.EmissionModule emissionR, emissionL;
        /// <summary>
        /// True for V6 or V8 distributions, unless RepositionEffects replaces it with the midpipe's
        /// twin value; gates every left-outlet effect.
        /// </summary>
        bool twin;

        /// <summary>
        /// Values worked out for the right outlet in the current frame and reused for the left; -1
        /// means they were not worked out this frame.
        /// </summary>
        private float distortion;
        private float pitch = 1;
        private float volume = 1;

        /// <summary>
        /// Recomputes before returning, so callers see the current modifier and midpipe blend
        /// rather than a value cached earlier.
        /// </summary>
        [HideInInspector] public float AccumulatedModifier
        {
            get
            {
                RecalculateModifiers();
                return accumulatedModifier;
            }
        }

        /// <summary>
        /// Each side's emission module is cached separately; ResetEmission handles both sides, so
        /// it can run after either one.
        /// </summary>
        void Awake()
        {
            if (smokeR != null)
            {
                emissionR = smokeR.emission;
                ResetEmission();
            }

            if (smokeL != null)
            {
                emissionL = smokeL.emission;
                ResetEmission();
            }
            
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            ResetEmission();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            ResetEmission();
        }

        public override void Init()
        {
            base.Init();
            // Seeded from this part's modifier; RecalculatePower later refines it with the
            // midpipe.
            accumulatedModifier = modifier;
            twin = distribution == Motor.Distributions.V6 || distribution == Motor.Distributions.V8;

            if (idleSFXR != null)
            {
                idleSFXR.clip = null;
            }

            if (idleSFXL != null)
            {
                idleSFXL.clip = null;
            }

            // Cleared so a failed initialisation leaves no stale midpipe reference.
            midpipe = null;

            if (inited == true)
            {
                midpipe = (ExhaustMidpipe) car.Get("ExhaustMidpipe");

                motor = (Motor)car.Get("Motor");

                if (motor != null)
                {
                    if (idleSFXR != null)
                    {
                        idleSFXR.clip = motor.idleSFX.clip;
                        idleSFXR.Play();
                        idleSFXR.Stop();
                    }

                    // The left source gets a clip only for twin layouts whose left object is
                    // active; otherwise its clip stays null and Update skips its sound.
                    if (idleSFXL != null && twin && idleSFXL.gameObject.activeSelf)
                    {
                        idleSFXL.clip = motor.idleSFX.clip;
                        idleSFXL.Play();
                        idleSFXL.Stop();
                    }
                }

                ignition = (Ignition)car.Get("Ignition");

                if (ignition == null || motor == null)
                {
                    inited = false;
                }
            }

            if (backfireL != null && twin)
            {
               backfireL.randomSeed = (uint)UnityEngine.Random.Range(0, 5000);
            }
            if (backfireR != null)
            {
                backfireR.randomSeed = (uint)UnityEngine.Random.Range(0, 5000);
            }

            // Runs after the part lookups because it uses car and motor, then repositions the
            // effects and resets the smoke.
            RecalculatePower();

            ResetEmission();
        }

        public void ResetEmission()
        {
            if (smokeR != null && smokeR.isPlaying)
            {
                emissionR = smokeR.emission;
                ParticleSystem.MinMaxCurve overtime = emissionR.rateOverTime;
                overtime.constantMax = 0;
                overtime.constantMin = 0;
                smokeR.Stop();
            }
            
            if (smokeL != null && smokeL.isPlaying)
            {
                emissionL = smokeL.emission;
                ParticleSystem.MinMaxCurve overtime = emissionL.rateOverTime;
                overtime.constantMax = 0;
                overtime.constantMin = 0;
                smokeL.Stop();
            }
        }

        /// <summary>
        /// Runs once per rendered frame, unlike the single-outlet part's FixedUpdate.
        /// </summary>
        void Update()
        {
            if (inited == false)
            {
                // Only the right system is checked here, but ResetEmission stops both sides.
                if (smokeR != null && smokeR.isPlaying)
                {
                    ResetEmission();
                }
                return;
            }

            // Power is read once, so both outlets use the same value within the frame.
            float power = motor.Power;

            if (power > 0)
            {
                if (ignition.BackfireTrigger)
                {
                    if (backfireR != null) 
                    {
                        backfireR.Play();
                    }

                    if (backfireL != null && twin)
                    {
                        backfireL.Play();
                    }
                }

                #region degradation
                // The wear interval depends on deltaTime and is rounded to a whole number of
                // frames, at least one. The modifier floor is 0.1.
                if (tick++ % Mathf.Max(1, Mathf.RoundToInt(1000f * Time.deltaTime * 60)) == 0 && modifier > 0.1f)
                {
                    // Each trigger removes 5e-5. The interval changes with each frame's deltaTime.
                    // Example: at 60 fps it is 1000 frames, at 30 fps 2000, and at 120 fps 500.
                    modifier -= 5e-5f;
                }
                #endregion

                if (smokeR != null)
                {
                    if (smokeR.isStopped)
                    {
                        smokeR.Play();
                    }

                    if (smokeR.isPlaying)
                    {
                        float carSpeed = car.speed < 0 ? -car.speed : car.speed;
                        float emitAmount = motor.Mixture * (1 - power);

                        var epmsR = emissionR.rateOverTime;
                        epmsR.constantMin = epmsR.constantMax = Mathf.Lerp(100, 200, Mathf.Clamp01(carSpeed / 80)) * emitAmount;
                        emissionR.rateOverTime = epmsR;

                        ParticleSystem.MainModule ppms = smokeR.main;
                        ppms.startLifetime = smokeLifetime.Evaluate(carSpeed) / 50;
                        ppms.startSpeed = emitAmount * 2;
                        ppms.startColor = new Color(0.49f, 0.525f, 0.588f, Mathf.Lerp(ppms.startColor.color.a, 0.615f * (1.05f - power), Time.deltaTime));
                    }

                    // The sentinels are reset every frame, so the left outlet never reuses values
                    // from an earlier frame when the right source has no clip or filter.
                    distortion = -1;
                    pitch = -1;
                    volume = -1;

                    if (idleSFXR != null && idleSFXR.clip != null)
                    {
                        AudioDistortionFilter adf = idleSFXR.GetComponent<AudioDistortionFilter>();
                        if (adf != null)
                        {
                            // With a midpipe the result is clamped to between 0 and 0.7; without
                            // one it is fixed at 0.8. Example: accumulatedModifier 1 and
                            // midpipe.distortion 0.1 give 0.7 − 0.3 + 0.1 = 0.5.
                            distortion = midpipe != null ? Mathf.Clamp(0.7f - accumulatedModifier * 0.3f + midpipe.distortion, 0f, 0.7f) : 0.8f;
                            adf.distortionLevel = distortion;
                        }

                        pitch = 0.4f + (motor.RPM / motor.MaxRPM * 2f);
                        idleSFXR.pitch = pitch;
                        volume = (0.1f + (motor.RPM / motor.MaxRPM * 0.45f + 0.45f * motor.Mixture)) * sfxVolume * idleSfxOwnVolume;
                        idleSFXR.volume = volume;
                        if (idleSFXR.isPlaying == false && motor.idleSFX != null && motor.idleSFX.isPlaying == true)
                        {
                            idleSFXR.Play();
                        }

                    }
                }

                // Left smoke and sound are driven only when twin is true.
                if (smokeL != null && twin)
                {
                    if (smokeL.isStopped)
                    {
                        smokeL.Play();
                    }

                    if (smokeL.isPlaying)
                    {
                        float carSpeed = car.speed < 0 ? -car.speed : car.speed;
                        float emitAmount = motor.Mixture * (1 - power);

                        var epmsL = emissionL.rateOverTime;
                        epmsL.constantMin = epmsL.constantMax = Mathf.Lerp(100, 200, Mathf.Clamp01(carSpeed / 80)) * emitAmount;
                        emissionL.rateOverTime = epmsL;

                        ParticleSystem.MainModule ppms = smokeL.main;
                        ppms.startLifetime = smokeLifetime.Evaluate(carSpeed) / 50;
                        ppms.startSpeed = emitAmount * 2;
                        ppms.startColor = new Color(0.49f, 0.525f, 0.588f, Mathf.Lerp(ppms.startColor.color.a, 0.615f * (1.05f - power), Time.deltaTime));
                    }

                    if (idleSFXL != null && idleSFXL.clip != null)
                    {
                        AudioDistortionFilter adf = idleSFXL.GetComponent<AudioDistortionFilter>();
                        if (adf != null)
                        {
                            // Reuses the right outlet's distortion if it was computed this frame;
                            // otherwise it applies the same formula.
                            adf.distortionLevel = distortion == -1 ? midpipe != null ? Mathf.Clamp(0.7f - accumulatedModifier * 0.3f + midpipe.distortion, 0f, 0.7f) : 0.8f : distortion;
                        }

                        idleSFXL.pitch = pitch == -1 ? 0.4f + (motor.RPM / motor.MaxRPM * 2f) : pitch;
                        idleSFXL.volume = volume == -1 ? (0.1f + (motor.RPM / motor.MaxRPM * 0.45f + 0.45f * motor.Mixture)) * sfxVolume * idleSfxOwnVolume : volume;
                        if (idleSFXL.isPlaying == false && motor.idleSFX != null && motor.idleSFX.isPlaying == true)
                        {
                            idleSFXL.Play();
                        }
                    }
                }
            }
            else
            {
                // Power at or below zero stops both smoke systems and both sounds.
                if (smokeR.isPlaying)
                {
                    smokeR.Stop();
                }

                if (smokeL != null && smokeL.isPlaying)
                {
                    smokeL.Stop();
                }

                if (idleSFXR != null && idleSFXR.isPlaying == true) 
                {
                    idleSFXR.Stop();
                }

                if (idleSFXL != null && idleSFXL.isPlaying == true)
                {
                    idleSFXL.Stop();
                }
            }
        }

        /// <summary>
        /// If car is unset, it is recovered from the motor. The midpipe is then fetched, the
        /// performance rate computed, and modifiers, effect positions and emission refreshed, in
        /// that order.
        /// </summary>
        public void RecalculatePower()
        {
            midpipe = null;
            if (car == null && motor != null && motor.Car != null)
            {
                car = motor.Car;
            }

            if (car != null)
            {
                midpipe = (ExhaustMidpipe)car.Get("ExhaustMidpipe");
            }

                                        
            // With a midpipe the two rates add around 1: for example 1.1 and 1.05 give 1.15.
            // Without one this part keeps 85% of its rate, so 1.1 gives 0.935.
            ExhaustSystemPerformanceRate = midpipe != null ? performanceRate + midpipe.GetMidpipePerformanceRate() - 1f : performanceRate * 0.85f;

            RecalculateModifiers();
            RepositionEffects();
            ResetEmission();
        }

        public void RecalculateModifiers()
        {
            // With a midpipe the two modifiers are averaged: for example 0.8 and 1 give 0.9.
            // Without one this part's modifier is scaled by 0.7, so 1 gives 0.7.
            accumulatedModifier = midpipe != null ? (midpipe.GetAccumulatedModifier() + modifier) / 2f : modifier * 0.7f;
        }

        /// <summary>
        /// By default the tips are this part's own transforms; a fitted midpipe supplies both the
        /// tips and the twin flag instead.
        /// </summary>
        public void RepositionEffects()
        {
            Transform[] tips = new Transform[] {TipPositionR, TipPositionL};
            

            if (midpipe != null)
            {
                twin = midpipe.twin;
                tips = midpipe.GetTipPosition();
                accumulatedModifier = (midpipe.GetAccumulatedModifier() + modifier) / 2f;

            }


            // The right effects take world position but only local rotation from tips[0].
            smokeR.gameObject.transform.position = tips[0].position;
            smokeR.gameObject.transform.localRotation = tips[0].localRotation;
            backfireR.gameObject.transform.position = tips[0].position;
            backfireR.gameObject.transform.localRotation = tips[0].localRotation;

            idleSFXR.gameObject.transform.position = tips[0].position;
            idleSFXR.gameObject.transform.localRotation = tips[0].localRotation;


            // The left objects are shown or hidden by twin only when all three exist and a second
            // tip is available.
            if (smokeL != null && backfireL != null && idleSFXL != null && tips.Length > 1)
            {
                smokeL.gameObject.SetActive(twin);
                backfireL.gameObject.SetActive(twin);
                idleSFXL.gameObject.SetActive(twin);

                if (twin)
                {
                    smokeL.gameObject.transform.position = tips[1].position;
                    smokeL.gameObject.transform.localRotation = tips[1].localRotation;
                    backfireL.gameObject.transform.position = tips[1].position;
                    backfireL.gameObject.transform.localRotation = tips[1].localRotation;

                    idleSFXL.gameObject.transform.position = tips[1].position;
                    idleSFXL.gameObject.transform.localRotation = tips[1].localRotation;
                }
            }
        }

        /// <summary>
        /// Sets a base volume and mutes at zero; while Power is positive, Update overwrites the
        /// volume with the RPM-based value.
        /// </summary>
        public override void OnSFXVolumeChanged(float volume)
        {
            if (idleSFXR != null) 
            {
                idleSFXR.volume = volume * idleSfxOwnVolume;
                idleSFXR.mute = volume == 0; 
            }

            if (idleSFXL != null) 
            { 
                idleSFXL.volume = volume * idleSfxOwnVolume;
                idleSFXL.mute = volume == 0;
            }
        }

        public override bool Detach(Transform newParent = null, bool detachChilds = false)
        {
            if (base.Detach(newParent, detachChilds))
            {
                ResetEmission();
                return true;
            }

            return false;
        }

        public override string GetDetailedInfo(string str)
        {
            // The label is looked up under the key "distribution." followed by the enum name.
            str = str.Replace("[distribution]", GetLabelForDetailedInfo(string.Format("distribution.{0}", distribution.ToString())));
            str = str.Replace("[performance]", performanceRate == 1f ? "-" : string.Format("{0:F0}%", (performanceRate - 1f) * 100));
            
            return str;
        }

        /// <summary>
        /// Only Motor parts are checked; any other part is Incompatible. A mismatched distribution
        /// returns Distribution. If the motor's car has a midpipe, L4 and L6 require forV false and
        /// V6 and V8 require forV true, otherwise Midpipe is returned. Other distributions skip the
        /// midpipe test.
        /// </summary>
        protected override Compatibility InternalCheckCompatibility(VComp comp)
        {
            if (comp.Id == VComponent.Motor)
            {
                Motor engine = (Motor)comp;

                if (engine.distribution != distribution)
                {
                    return Compatibility.Distribution;
                }
                else if (comp.Car != null)
                {
                    ExhaustMidpipe mid = (ExhaustMidpipe)comp.Car.Get("ExhaustMidpipe");
                    if (mid != null)
                    {
                        switch (distribution)
                        {
                            case Motor.Distributions.L4:
                            case Motor.Distributions.L6:
                                if (mid.forV) return Compatibility.Midpipe;
                                break;
                            case Motor.Distributions.V6:
                            case Motor.Distributions.V8:
                                if (mid.forV == false) return Compatibility.Midpipe;
                                break;

                        }
                    }

                }

                return Compatibility.Compatible;
            }

            


            return Compatibility.Incompatible;
        }
    }
}
