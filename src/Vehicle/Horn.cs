/*
 * Sounds the horn while the horn switch and horn fuse are on and wear is above 0.3. Its current
 * draw is scaled by the generator's supply ratio, or the battery's without a generator. Volume
 * follows the supplied share and the wear. Init disables the horn without a fusebox or any power
 * source.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class Horn : VComp
	{
		public AudioSource hornSFX;
		private Generator generator;
		private Fusebox fusebox;
		private Battery battery;

        public float hornSfxOwnVolume = 0.7F;

        public override void Init()
        {
            base.Init();
            if (hornSFX != null)
                hornSFX.pitch = 1;

            generator = (Generator)car.Get("Generator", "Root");
            battery = (Battery)car.Get("Battery", "Root");
            fusebox = (Fusebox)car.Get("Fusebox", "Root");

            if ((battery == null && generator == null) || fusebox == null)
                inited = false;
        }

		void FixedUpdate()
		{
			if (!inited)
				return;

            if (car.hornSwitch && fusebox.HornFuse && modifier > 0.3f)
			{
				if (generator != null)
				{
					consumption = requiredAmper * generator.ActualConsumptionRatio;
				}	
                else if (battery != null)
				{
					consumption = requiredAmper * battery.ActualConsumptionRatio;
				}

				if(hornSFX != null)
				{
                    if (!hornSFX.isPlaying)
                        hornSFX.Play();
                    if(hornSFX.isPlaying)
                        hornSFX.volume = sfxVolume * (consumption / requiredAmper) * modifier * hornSfxOwnVolume;
				}
			}
			else
			{
				consumption = 0;
				if(hornSFX != null && hornSFX.isPlaying)
					hornSFX.Stop();
			}
		}

        /// <summary>
        /// Sets volume without the supply and wear factors; FixedUpdate overwrites it while the
        /// horn sounds.
        /// </summary>
        public override void OnSFXVolumeChanged(float volume)
        {
            if(hornSFX != null)
                hornSFX.volume = volume * hornSfxOwnVolume;
        }
    }
}
