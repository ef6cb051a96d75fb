// Stands in for the Unity engine: the folder for the game's data, which the host may point elsewhere.
using System;
using System.IO;

namespace UnityEngine
{
		public static class Application
		{
				static string path = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.LocalApplicationData), AppDomain.CurrentDomain.FriendlyName);

				/// <summary>
				/// Made when missing.
				/// </summary>
				public static string persistentDataPath {
						get { return Directory.CreateDirectory (path).FullName; }
						set { path = value; }
				}
		}
}
