// Stands in for the Unity engine: the log writes on standard output.
using System;

namespace UnityEngine
{
		public static class Debug
		{
				public static void Log (object message)
				{
						Console.WriteLine (message);
				}
		}
}
