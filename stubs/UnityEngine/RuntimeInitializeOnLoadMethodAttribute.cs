// Stands in for the Unity engine: Player.Run calls each static method marked with this attribute.
using System;

namespace UnityEngine
{
		public enum RuntimeInitializeLoadType
		{
				BeforeSceneLoad
		}

		[AttributeUsage (AttributeTargets.Method)]
		public class RuntimeInitializeOnLoadMethodAttribute : Attribute
		{
				public RuntimeInitializeOnLoadMethodAttribute (RuntimeInitializeLoadType loadType)
				{
				}
		}
}
