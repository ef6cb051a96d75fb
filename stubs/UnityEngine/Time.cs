// Stands in for the Unity engine: the player sets the time at the start of each frame.
namespace UnityEngine
{
		public static class Time
		{
				/// <summary>
				/// Seconds since the player started.
				/// </summary>
				public static float time { get; internal set; }
		}
}
