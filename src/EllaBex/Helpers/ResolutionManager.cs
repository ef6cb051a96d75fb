/*
 * Wraps Unity's Screen API to list display resolutions at or above a minimum width, read the
 * current display and window sizes, and apply a resolution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EllaBex.Helpers
{
		public class ResolutionManager
		{
				public static List<Resolution> GetSupportedResolutions (float minWidth)
				{
						Debug.Log ("GetSupportedResolutions 1");
						// Distinct drops only exact duplicates, where every field, including the
						// refresh rate, matches.
						Resolution[] resolutions = Screen.resolutions.Distinct ().ToArray ();
						List<Resolution> filterRes = new List<Resolution> ();
						Debug.Log ("GetSupportedResolutions 2");

						foreach (var res in resolutions) {
								if (res.width >= minWidth) {
										filterRes.Add (res);
								}
						}

						Debug.Log ("GetSupportedResolutions 3");
						// Grouping by width and height keeps the first entry of each size. For
						// example, 1920x1080 at 60 Hz and at 144 Hz become one item with whichever
						// rate came first.
						List<Resolution> filteredResolutions =
								filterRes
										.GroupBy (g => new { g.width, g.height })
										.Select (g => g.First ())
										.ToList ();
						Debug.Log ("GetSupportedResolutions 4");

						return filteredResolutions;
				}

				public static Resolution GetCurrentResolution ()
				{
						return Screen.currentResolution;
				}

				public static Resolution GetCurrentWindowResolution ()
				{
						// Screen.width and Screen.height give the window's size, which is paired
						// with the display's refresh rate.
						return new Resolution {
								width = Screen.width,
								height = Screen.height,
								refreshRate = Screen.currentResolution.refreshRate
						};
				}

				public static Resolution GetLowestResolution (float minHorizontalResolution)
				{
						var resolutions = GetSupportedResolutions (minHorizontalResolution);
						Debug.Log ("resolutions: " + resolutions.Count);
						// Returns the first entry in Screen.resolutions order, and throws
						// ArgumentOutOfRangeException when no resolution meets the minimum.
						return resolutions [0];
				}

				public static void SetResolution (Resolution resolution, bool fullscreen = false)
				{
						SetResolution (resolution.width, resolution.height, fullscreen);
				}

				public static void SetResolution (int width, int height, bool fullscreen = false)
				{
						Screen.SetResolution (width, height, fullscreen);
				}
		}

}
