/*
 * Runs actions on Unity's captured synchronization context, and repeats an action after each delay
 * until a token is cancelled.
 */
using System;
using UnityEngine;
using System.Threading;
using System.Threading.Tasks;

namespace EllaBex.AwaitHelpers
{
		public static class AwaitHelper
		{
				public static void RunOnUnityScheduler (Action action)
				{
						if (SynchronizationContext.Current == SyncContextUtil.UnitySynchronizationContext) {
								action ();
						} else {
								SyncContextUtil.UnitySynchronizationContext.Post (_ => action (), null);
						}
				}

				public static async Task ExecuteRepeating (Action action, int delay, CancellationToken cancellationToken)
				{
						while (!cancellationToken.IsCancellationRequested) {
								// Cancellation during the wait throws out of Task.Delay, so the
								// action does not run again after it.
								await Task.Delay (delay, cancellationToken);
								action ();
						}
				}
		}
}
