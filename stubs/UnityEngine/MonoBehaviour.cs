// Stands in for the Unity engine: game objects, their components and coroutines, which the player steps.
using System;
using System.Collections;

namespace UnityEngine
{
		public class GameObject
		{
				public string name;

				public GameObject (string name)
				{
						this.name = name;
				}

				public T AddComponent<T> () where T : MonoBehaviour
				{
						return Activator.CreateInstance<T> ();
				}
		}

		public class MonoBehaviour
		{
				/// <summary>
				/// Runs the routine's first step at once; the player steps it once a frame after.
				/// </summary>
				public Coroutine StartCoroutine (IEnumerator routine)
				{
						var coroutine = new Coroutine (routine);
						if (coroutine.Step ()) {
								Player.coroutines.Add (coroutine);
						}
						return coroutine;
				}
		}

		public class Coroutine
		{
				IEnumerator routine;

				internal Coroutine (IEnumerator routine)
				{
						this.routine = routine;
				}

				/// <summary>
				/// False once the routine has ended; an exception ends it alone and is logged.
				/// </summary>
				internal bool Step ()
				{
						try {
								return routine.MoveNext ();
						} catch (Exception ex) {
								Debug.Log (ex);
								return false;
						}
				}
		}
}
