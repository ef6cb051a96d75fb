using UnityEngine;

namespace TeldeVik.Helpers
{
		/// <summary>
		/// Creates on first use one GameObject named after T with a T component, and hands back
		/// that same component every time after.
		/// </summary>
		public static class SingletonGameObject<T> where T : MonoBehaviour
		{
				static T instance;

				public static T Instance {
						get {
								if (instance == null) {
										instance = new GameObject (typeof (T).Name).AddComponent<T> ();
								}
								return instance;
						}
				}
		}
}
