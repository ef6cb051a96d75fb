/*
 * Captures Unity's main-thread synchronization context before the first scene loads. Actions then
 * run on it inline when already on that context, and are otherwise posted to run later.
 */
using UnityEngine;
using System;
using System.Threading;

namespace EllaBex.AwaitHelpers
{
		public static class SyncContextUtil
		{
				public static int UnityThreadId { get; private set; }

				public static SynchronizationContext UnitySynchronizationContext { get; private set; }

				[RuntimeInitializeOnLoadMethod (RuntimeInitializeLoadType.BeforeSceneLoad)]
				static void Install ()
				{
						// This runs on the main thread at startup, so Current is Unity's context
						// here.
						UnitySynchronizationContext = SynchronizationContext.Current;
						UnityThreadId = Thread.CurrentThread.ManagedThreadId;
				}

				public static void RunOnUnityScheduler (Action action)
				{
						if (SynchronizationContext.Current == UnitySynchronizationContext) {
								action ();
						} else {
								UnitySynchronizationContext.Post (_ => action (), null);
						}
				}
		}
}
