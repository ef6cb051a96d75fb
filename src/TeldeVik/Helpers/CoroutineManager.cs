using UnityEngine;

namespace TeldeVik.Helpers
{
		/// <summary>
		/// Holds no behaviour; coroutines that belong to no other object run on its singleton.
		/// </summary>
		public class CoroutineManager : MonoBehaviour
		{
		}
}
