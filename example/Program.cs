/*
 * Runs a small demo game inside Player.Run's frame loop. It rebuilds a score table in example.db,
 * saves and then updates rows, prints them, and awaits a three-step coroutine. It then sets the
 * display's modes and applies the one that ResolutionManager picks for a 1024 minimum width.
 * Player.Run supplies the main thread that each await resumes on, and it steps the coroutine once
 * a frame.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using EllaBex.AwaitHelpers;
using EllaBex.Helpers;
using EllaBex.SQLite;
using SQLite;
using UnityEngine;

namespace Example
{
		/// <summary>
		/// A small entity of the game's own.
		/// </summary>
		public class Score : IBusinessEntity
		{
				[PrimaryKey, AutoIncrement]
				public int ID { get; set; }
				public string Name { get; set; }
				public int Points { get; set; }
		}

		/// <summary>
		/// Does the host's part: starts the player with a game that uses the library.
		/// </summary>
		public static class Program
		{
				public static void Main ()
				{
						Player.Run (Game);
				}

				static async Task Game ()
				{
						// Per SQLiteTests, the file is created under
						// Application.persistentDataPath.
						var scores = new BusinessRepository<Score> (new SQLiteDatabase ("example.db"));
						// Recreate empties the table, so each run starts with no rows.
						await scores.Recreate ();
						var ann = new Score { Name = "Ann", Points = 10 };
						// ann's ID is 0, so SaveItem inserts her and fills in ann.ID.
						await scores.SaveItem (ann);
						await scores.SaveItem (new Score { Name = "Bob", Points = 7 });
						ann.Points = 12;
						// ann now has an ID, so this save updates her row, leaving two rows with
						// Ann at 12.
						await scores.SaveItem (ann);
						foreach (var score in await scores.GetItems ()) {
								Console.WriteLine ("row " + score.ID + ": " + score.Name + " " + score.Points);
						}

						// Steps prints one line per frame, and the await resumes only after the
						// routine ends.
						await new AwaitableCoroutine<IEnumerator> (Steps ());
						// Player.Run sets Time.time at the start of each frame, so this is the
						// resuming frame's time.
						Console.WriteLine ("coroutine done at " + Time.time);

						Screen.resolutions = new [] {
								new Resolution { width = 800, height = 600, refreshRate = 60 },
								new Resolution { width = 1280, height = 720, refreshRate = 60 },
								new Resolution { width = 1280, height = 720, refreshRate = 75 },
								new Resolution { width = 1920, height = 1080, refreshRate = 60 }
						};
						// By the rule HelpersTests checks, 800x600 is narrower than 1024 and is
						// dropped, and the 75 Hz 1280x720 mode repeats a size already kept, so it
						// is dropped too.
						foreach (var res in ResolutionManager.GetSupportedResolutions (1024)) {
								Console.WriteLine ("supported " + res.width + "x" + res.height + "@" + res.refreshRate);
						}
						ResolutionManager.SetResolution (ResolutionManager.GetLowestResolution (1024));
						var window = ResolutionManager.GetCurrentWindowResolution ();
						Console.WriteLine ("window " + window.width + "x" + window.height);
				}

				static IEnumerator Steps ()
				{
						for (int step = 1; step <= 3; step++) {
								Console.WriteLine ("step " + step);
								yield return null;
						}
				}
		}
}
