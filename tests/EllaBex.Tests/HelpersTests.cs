/*
 * Tests ResolutionManager against the static Screen values, which each test sets directly, and the
 * change-reporting setters of SetPropertyUtility.
 */
using System;
using EllaBex.Helpers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace EllaBex.Tests
{
		public class HelpersTests
		{
				/// <summary>
				/// Resolution is a struct, so Assert.Equal compares these field by field.
				/// </summary>
				static Resolution Mode (int width, int height, int refreshRate)
				{
						return new Resolution { width = width, height = height, refreshRate = refreshRate };
				}

				[Fact]
				public void GetSupportedResolutions_KeepsFirstModePerSizeAtLeastMinWidth ()
				{
						// With a minimum of 1280, 800x600 is dropped. The second 1280x720@60 and
						// 1920x1080@60 repeat sizes already kept, so they go too, and the
						// remaining modes keep the order they first appeared in.
						Screen.resolutions = new [] { Mode (800, 600, 60), Mode (1920, 1080, 75), Mode (1280, 720, 60), Mode (1920, 1080, 60), Mode (1280, 720, 60), Mode (1280, 1024, 60) };
						Assert.Equal (new [] { Mode (1920, 1080, 75), Mode (1280, 720, 60), Mode (1280, 1024, 60) }, ResolutionManager.GetSupportedResolutions (1280));
						// The result is the first kept entry, 1920x1080, even though 1280x720 is
						// smaller.
						Assert.Equal (Mode (1920, 1080, 75), ResolutionManager.GetLowestResolution (1280));
						// No mode is at least 2560 wide, so the call throws.
						Assert.Throws<ArgumentOutOfRangeException> (() => ResolutionManager.GetLowestResolution (2560));
				}

				[Fact]
				public void GetCurrentResolutions_GiveDisplayModeAndWindowSize ()
				{
						Screen.currentResolution = Mode (1920, 1080, 144);
						Screen.width = 1024;
						Screen.height = 768;
						Assert.Equal (Mode (1920, 1080, 144), ResolutionManager.GetCurrentResolution ());
						// The window resolution combines Screen.width and Screen.height with the
						// display's 144 Hz.
						Assert.Equal (Mode (1024, 768, 144), ResolutionManager.GetCurrentWindowResolution ());
				}

				[Fact]
				public void SetResolution_ResizesWindowAndDisplayOnlyInFullScreen ()
				{
						Screen.currentResolution = Mode (1920, 1080, 60);
						ResolutionManager.SetResolution (Mode (1280, 720, 75));
						// In a window, the size comes from the mode but the rate stays the
						// display's 60 Hz, and the display mode is untouched.
						Assert.Equal (Mode (1280, 720, 60), ResolutionManager.GetCurrentWindowResolution ());
						Assert.Equal (Mode (1920, 1080, 60), Screen.currentResolution);
						// In full screen, Screen.SetResolution gives the display 800x600 and keeps
						// 60 Hz.
						ResolutionManager.SetResolution (800, 600, true);
						Assert.Equal (Mode (800, 600, 60), Screen.currentResolution);
						Assert.Equal (Mode (800, 600, 60), ResolutionManager.GetCurrentWindowResolution ());
				}

				[Fact]
				public void SetProperty_StoresAndReportsOnlyChanges ()
				{
						var color = new Color { r = 1, g = 0.5f, b = 0, a = 1 };
						// An equal value reports false, while an alpha change of 0.001 counts as a
						// change.
						Assert.False (SetPropertyUtility.SetColor (ref color, new Color { r = 1, g = 0.5f, b = 0, a = 1 }));
						Assert.True (SetPropertyUtility.SetColor (ref color, new Color { r = 1, g = 0.5f, b = 0, a = 0.999f }));
						Assert.Equal (0.999f, color.a);

						int size = 3;
						Assert.False (SetPropertyUtility.SetStruct (ref size, 3));
						Assert.True (SetPropertyUtility.SetStruct (ref size, 4));
						Assert.Equal (4, size);

						string text = null;
						Assert.False (SetPropertyUtility.SetClass (ref text, null));
						Assert.True (SetPropertyUtility.SetClass (ref text, "a"));
						// An equal but separate string reports false, so SetClass compares by
						// value, not by reference.
						Assert.False (SetPropertyUtility.SetClass (ref text, new string ('a', 1)));
						Assert.True (SetPropertyUtility.SetClass<string> (ref text, null));
						Assert.Null (text);
				}
		}
}
