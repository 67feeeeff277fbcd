// Stand-in for the Unity engine's ParticleSystem with the Unity 2017 module API (emission, main and
// shape modules are views onto their system: setting a value on a module copy sets it on the system).
// No particles are simulated: Play and Stop set the playing state of the system and its children.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		bool playing;
		MinMaxCurve rateOverTime = new MinMaxCurve(10f);
		MinMaxCurve startLifetime = new MinMaxCurve(5f);
		MinMaxCurve startSpeed = new MinMaxCurve(5f);
		MinMaxCurve startSize = new MinMaxCurve(1f);
		MinMaxGradient startColor = new MinMaxGradient(Color.white);
		float shapeRadius = 1f;

		public uint randomSeed;

		public bool isPlaying
		{
			get { return playing; }
		}

		public bool isStopped
		{
			get { return !playing; }
		}

		public EmissionModule emission
		{
			get { return new EmissionModule(this); }
		}

		public MainModule main
		{
			get { return new MainModule(this); }
		}

		public ShapeModule shape
		{
			get { return new ShapeModule(this); }
		}

		public void Play()
		{
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) p.playing = true;
		}

		public void Stop()
		{
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) p.playing = false;
		}

		public struct MinMaxCurve
		{
			public float constantMin;
			public float constantMax;

			public MinMaxCurve(float constant)
			{
				constantMin = 0f;
				constantMax = constant;
			}

			public static implicit operator MinMaxCurve(float constant)
			{
				return new MinMaxCurve(constant);
			}
		}

		public struct MinMaxGradient
		{
			public Color color;

			public MinMaxGradient(Color color)
			{
				this.color = color;
			}

			public static implicit operator MinMaxGradient(Color color)
			{
				return new MinMaxGradient(color);
			}
		}

		public struct EmissionModule
		{
			readonly ParticleSystem system;

			internal EmissionModule(ParticleSystem system)
			{
				this.system = system;
			}

			public MinMaxCurve rateOverTime
			{
				get { return system.rateOverTime; }
				set { system.rateOverTime = value; }
			}
		}

		public struct MainModule
		{
			readonly ParticleSystem system;

			internal MainModule(ParticleSystem system)
			{
				this.system = system;
			}

			public MinMaxCurve startLifetime
			{
				get { return system.startLifetime; }
				set { system.startLifetime = value; }
			}

			public MinMaxCurve startSpeed
			{
				get { return system.startSpeed; }
				set { system.startSpeed = value; }
			}

			public MinMaxCurve startSize
			{
				get { return system.startSize; }
				set { system.startSize = value; }
			}

			public MinMaxGradient startColor
			{
				get { return system.startColor; }
				set { system.startColor = value; }
			}
		}

		public struct ShapeModule
		{
			readonly ParticleSystem system;

			internal ShapeModule(ParticleSystem system)
			{
				this.system = system;
			}

			public float radius
			{
				get { return system.shapeRadius; }
				set { system.shapeRadius = value; }
			}
		}
	}
}
