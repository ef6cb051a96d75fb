// Stands in for the Unity engine: the host sets the display's modes and the window as it stands in for the display.
namespace UnityEngine
{
		public struct Resolution
		{
				public int width;
				public int height;
				public int refreshRate;
		}

		public static class Screen
		{
				/// <summary>
				/// The display's modes.
				/// </summary>
				public static Resolution[] resolutions { get; set; } = new Resolution[0];

				/// <summary>
				/// The display's current mode.
				/// </summary>
				public static Resolution currentResolution { get; set; }

				/// <summary>
				/// The window's size.
				/// </summary>
				public static int width { get; set; }

				public static int height { get; set; }

				/// <summary>
				/// Resizes the window; in full screen the display's current mode takes that size too,
				/// keeping its refresh rate.
				/// </summary>
				public static void SetResolution (int width, int height, bool fullscreen)
				{
						Screen.width = width;
						Screen.height = height;
						if (fullscreen) {
								currentResolution = new Resolution { width = width, height = height, refreshRate = currentResolution.refreshRate };
						}
				}
		}
}
