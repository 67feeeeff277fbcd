// Stand-in for the Unity engine's screen, displays, cursor, quality settings and system information.
// There is no device: the screen is a 1920 x 1080 display at 60 Hz with a fixed list of modes,
// settings hold what is set on them, and SystemInfo reports the machine the program runs on, with no
// graphics device (GraphicsDeviceType.Null).
using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public struct Resolution
	{
		public int width;
		public int height;
		public int refreshRate;

		public override string ToString()
		{
			return width + " x " + height + " @ " + refreshRate + "Hz";
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public static class Screen
	{
		static readonly Resolution[] modes =
		{
			new Resolution { width = 800, height = 600, refreshRate = 60 },
			new Resolution { width = 1024, height = 768, refreshRate = 60 },
			new Resolution { width = 1280, height = 720, refreshRate = 60 },
			new Resolution { width = 1280, height = 1024, refreshRate = 60 },
			new Resolution { width = 1366, height = 768, refreshRate = 60 },
			new Resolution { width = 1600, height = 900, refreshRate = 60 },
			new Resolution { width = 1920, height = 1080, refreshRate = 60 },
		};

		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static bool fullScreen = true;
		public static int sleepTimeout = -2;

		/// <summary>The full-screen modes of the display, smallest first.</summary>
		public static Resolution[] resolutions
		{
			get { return (Resolution[])modes.Clone(); }
		}

		/// <summary>The display's mode in a window; the mode set last in full screen.</summary>
		public static Resolution currentResolution
		{
			get
			{
				if (!fullScreen) return modes[modes.Length - 1];
				return new Resolution { width = width, height = height, refreshRate = 60 };
			}
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	public class Display
	{
		public static Display[] displays = { new Display() };

		/// <summary>
		/// Does nothing in this stub; in Unity, Activate switches on output to that display.
		/// </summary>
		public void Activate()
		{
		}
	}

	public static class Cursor
	{
		public static bool visible = true;
	}

	public static class QualitySettings
	{
		static int level = 5;

		public static string[] names
		{
			get { return new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; }
		}

		public static int vSyncCount = 1;
		public static int antiAliasing;

		public static int GetQualityLevel()
		{
			return level;
		}

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			level = Mathf.Clamp(index, 0, names.Length - 1);
		}
	}

	public static class SystemInfo
	{
		public static string deviceName
		{
			get { return Environment.MachineName; }
		}

		public static string deviceModel
		{
			get { return ReadText("/sys/class/dmi/id/product_name") ?? RuntimeInformation.OSArchitecture.ToString(); }
		}

		public static string operatingSystem
		{
			get { return RuntimeInformation.OSDescription; }
		}

		public static string processorType
		{
			get { return CpuInfo("model name") ?? RuntimeInformation.ProcessArchitecture.ToString(); }
		}

		/// <summary>In MHz; 0 where the system does not tell.</summary>
		public static int processorFrequency
		{
			get
			{
				double mhz;
				string s = CpuInfo("cpu MHz");
				return s != null && double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out mhz) ? (int)mhz : 0;
			}
		}

		public static int processorCount
		{
			get { return Environment.ProcessorCount; }
		}

		/// <summary>In MB.</summary>
		public static int systemMemorySize
		{
			// Gives the memory that the .NET garbage collector reports as available to the
			// process. That can be less than the machine's RAM, for example under a container
			// limit, whereas Unity reports the memory installed in the system.
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}

		public static string graphicsDeviceName
		{
			get { return "Null Device"; }
		}

		public static GraphicsDeviceType graphicsDeviceType
		{
			get { return GraphicsDeviceType.Null; }
		}

		/// <summary>In MB.</summary>
		public static int graphicsMemorySize
		{
			// Always 0 here; Unity reports the graphics card's memory in MB.
			get { return 0; }
		}

		static string ReadText(string path)
		{
			return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
		}

		static string CpuInfo(string key)
		{
			if (!File.Exists("/proc/cpuinfo")) return null;
			foreach (string line in File.ReadLines("/proc/cpuinfo"))
			{
				int colon = line.IndexOf(':');
				if (colon > 0 && line.Substring(0, colon).Trim() == key) return line.Substring(colon + 1).Trim();
			}
			return null;
		}
	}
}

namespace UnityEngine.Rendering
{
	public enum GraphicsDeviceType
	{
		Null = 4
	}
}
