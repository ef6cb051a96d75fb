// Stands in for the Unity engine: the player loop, which runs the game on the calling thread as the main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
		public static class Player
		{
				internal static List<Coroutine> coroutines = new List<Coroutine> ();

				/// <summary>
				/// Queues each posted callback for the main thread.
				/// </summary>
				class MainThreadContext : SynchronizationContext
				{
						internal ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)> ();

						public override void Post (SendOrPostCallback callback, object state)
						{
								queue.Enqueue ((callback, state));
						}
				}

				/// <summary>
				/// Calls the [RuntimeInitializeOnLoadMethod] methods of the assemblies that the game uses,
				/// starts the game and runs frames until its task ends, then rethrows its exception.
				/// </summary>
				public static void Run (Func<Task> game)
				{
						var previous = SynchronizationContext.Current;
						var context = new MainThreadContext ();
						SynchronizationContext.SetSynchronizationContext (context);
						coroutines.Clear ();
						Time.time = 0;
						var clock = Stopwatch.StartNew ();
						try {
								var main = game.Method.Module.Assembly;
								var assemblies = main.GetReferencedAssemblies ().Select (Assembly.Load).Append (main)
										.Where (a => a.GetReferencedAssemblies ().Any (r => r.Name == "UnityEngine"));
								foreach (var method in assemblies.SelectMany (a => a.GetTypes ()).SelectMany (t => t.GetMethods (BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))) {
										if (method.IsDefined (typeof (RuntimeInitializeOnLoadMethodAttribute))) {
												method.Invoke (null, null);
										}
								}

								var task = game ();
								while (!task.IsCompleted) {
										Time.time = (float) clock.Elapsed.TotalSeconds;
										var running = coroutines.ToArray ();
										for (int n = context.queue.Count; n > 0 && context.queue.TryDequeue (out var posted); n--) {
												posted.Item1 (posted.Item2);
										}
										foreach (var coroutine in running) {
												if (!coroutine.Step ()) {
														coroutines.Remove (coroutine);
												}
										}
										Thread.Sleep (10);
								}
								task.GetAwaiter ().GetResult ();
						} finally {
								SynchronizationContext.SetSynchronizationContext (previous);
						}
				}
		}
}
