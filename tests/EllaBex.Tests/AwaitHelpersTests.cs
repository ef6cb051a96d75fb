/*
 * Tests the await helpers by running each case as a game inside Player.Run. That loop, on the test
 * thread, runs posted callbacks and steps coroutines about every 10 ms. The cases check that an
 * action handed in from a worker thread runs on the main thread (SyncContextUtil.UnityThreadId).
 * They check that ExecuteRepeating waits before each run and stops on cancellation. They also
 * check that AwaitableCoroutine steps once per frame, resumes awaiters on the main thread and
 * passes cancellation, routine exceptions and handed-over results to the awaiter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using EllaBex.AwaitHelpers;
using UnityEngine;
using Xunit;

// The engine stand-in's state is static.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace EllaBex.Tests
{
		public class AwaitHelpersTests
		{
				/// <summary>
				/// Records the frame's time of each step, or -1 for a step off the main thread.
				/// </summary>
				static IEnumerator Steps (List<float> times, int count)
				{
						for (int step = 0; step < count; step++) {
								times.Add (Thread.CurrentThread.ManagedThreadId == SyncContextUtil.UnityThreadId ? Time.time : -1);
								yield return null;
						}
				}

				[Fact]
				public void RunOnUnityScheduler_RunsAtOnceOnMainThreadAndPostsFromWorker ()
				{
						// Both scheduler entry points go through the same checks, each in its own
						// Player.Run, which clears coroutines and resets Time.time.
						foreach (Action<Action> run in new Action<Action>[] { AwaitHelper.RunOnUnityScheduler, SyncContextUtil.RunOnUnityScheduler }) {
								Player.Run (async () => {
										int main = Thread.CurrentThread.ManagedThreadId;
										Assert.Equal (main, SyncContextUtil.UnityThreadId);
										bool ran = false;
										// On the main thread the action must run inside the call,
										// so ran is already true with no frame passing.
										run (() => ran = true);
										Assert.True (ran);

										var thread = new TaskCompletionSource<int> ();
										// From a pool thread the action still has to run on the
										// main thread, and possibly only after run returns, so the
										// test awaits the TaskCompletionSource rather than
										// Task.Run's task.
										await Task.Run (() => run (() => thread.SetResult (Thread.CurrentThread.ManagedThreadId)));
										Assert.Equal (main, await thread.Task);
								});
						}
				}

				[Fact]
				public void ExecuteRepeating_RunsAfterEachDelayUntilCancelledInAction ()
				{
						Player.Run (async () => {
								var cancel = new CancellationTokenSource ();
								var clock = Stopwatch.StartNew ();
								var runs = new List<long> ();
								await AwaitHelper.ExecuteRepeating (() => {
										runs.Add (clock.ElapsedMilliseconds);
										// Cancelling from inside the third run ends the loop, and
										// the awaited task completes without throwing.
										if (runs.Count == 3)
												cancel.Cancel ();
								}, 100, cancel.Token);
								Assert.Equal (3, runs.Count);
								// The 100 ms delay comes before each run: the first run lands at
								// about 100 ms and the third after three delays, at about 300,
								// with 10 ms allowed for timer slack.
								Assert.True (runs [0] >= 90 && runs [2] >= 290);
						});
				}

				[Fact]
				public void ExecuteRepeating_CancelledDuringWait_Throws ()
				{
						Player.Run (async () => {
								int runs = 0;
								// The token fires at 100 ms, inside the first 1000 ms wait, so the
								// action never runs and the wait surfaces as
								// TaskCanceledException.
								await Assert.ThrowsAsync<TaskCanceledException> (() => AwaitHelper.ExecuteRepeating (() => runs++, 1000, new CancellationTokenSource (100).Token));
								Assert.Equal (0, runs);
						});
				}

				[Fact]
				public void AwaitableCoroutine_StepsOncePerFrameAndResumesOnMainThread ()
				{
						Player.Run (async () => {
								var times = new List<float> ();
								for (int run = 1; run <= 2; run++) {
										IEnumerator routine = Steps (times, 3);
										// The await hands back the very routine that was passed
										// in, and a second coroutine works after the first has
										// ended.
										Assert.Same (routine, await new AwaitableCoroutine<IEnumerator> (routine));
										Assert.Equal (SyncContextUtil.UnityThreadId, Thread.CurrentThread.ManagedThreadId);
										Assert.Equal (3 * run, times.Count);
								}
								// The times rise strictly across both runs, so every step had its
								// own frame, including the first step of the second routine after
								// the resume.
								for (int step = 1; step < times.Count; step++) {
										Assert.True (times [step] > times [step - 1]);
								}
						});
				}

				[Fact]
				public void AwaitableCoroutine_YieldsPlainInstructionOnceAndStartsFromWorkerOnMainThread ()
				{
						Player.Run (async () => {
								// A yield instruction that is not an enumerator is yielded once
								// and handed back by the await.
								Assert.Equal ("wait", await new AwaitableCoroutine<string> ("wait"));

								var times = new List<float> ();
								// The coroutine is started from a pool thread, yet no -1 appears
								// in times and the continuation comes back with the main thread's
								// ID.
								int resumed = await Task.Run (async () => {
										await new AwaitableCoroutine<IEnumerator> (Steps (times, 3));
										return Thread.CurrentThread.ManagedThreadId;
								});
								Assert.Equal (3, times.Count);
								Assert.DoesNotContain (-1, times);
								Assert.Equal (SyncContextUtil.UnityThreadId, resumed);

								// A worker's awaiter may attach only after the main thread has ended the routine.
								var ended = new AwaitableCoroutine<string> ("wait");
								// Awaiting a second coroutine lets frames pass, so the first one
								// has ended before an awaiter attaches.
								await new AwaitableCoroutine<string> ("wait");
								Assert.True (ended.IsCompleted);
								var resumedLate = new TaskCompletionSource<int> ();
								// A continuation attached after completion from a worker must
								// still run on the main thread; WaitAsync makes a lost
								// continuation fail after 5 s instead of hanging.
								await Task.Run (() => ((INotifyCompletion) ended).OnCompleted (() => resumedLate.SetResult (Thread.CurrentThread.ManagedThreadId)));
								Assert.Equal (SyncContextUtil.UnityThreadId, await resumedLate.Task.WaitAsync (TimeSpan.FromSeconds (5)));
						});
				}

				[Fact]
				public void AwaitableCoroutine_CancelledOrFailing_StopsSteppingAndThrowsToAwaiter ()
				{
						Player.Run (async () => {
								var cancel = new CancellationTokenSource ();
								var times = new List<float> ();
								// The token here comes through ConfigureAwait; its cancellation
								// surfaces as OperationCanceledException itself.
								var coroutine = new AwaitableCoroutine<IEnumerator> (Steps (times, 1000)).ConfigureAwait (cancel.Token);
								// The lambda reads the coroutine variable on each call, so the
								// reassignment below reuses it for the failing routine.
								Func<Task> awaitCoroutine = async () => await coroutine;
								cancel.CancelAfter (50);
								await Assert.ThrowsAsync<OperationCanceledException> (() => awaitCoroutine ().WaitAsync (TimeSpan.FromSeconds (5)));
								int stepped = times.Count;
								await Task.Delay (100);
								// No steps are added in the 100 ms after cancellation, so the
								// routine stopped being stepped.
								Assert.Equal (stepped, times.Count);

								IEnumerator Fail ()
								{
										yield return null;
										// The exception comes on the second step, a frame later,
										// and must still reach the awaiter.
										throw new InvalidOperationException ("routine failed");
								}
								coroutine = new AwaitableCoroutine<IEnumerator> (Fail ());
								await Assert.ThrowsAsync<InvalidOperationException> (() => awaitCoroutine ().WaitAsync (TimeSpan.FromSeconds (5)));
						});
				}

				[Fact]
				public void AwaitableCoroutineWithResult_ReturnsResultHandedOver ()
				{
						Player.Run (async () => {
								// The variable is declared before assignment so that Compute can
								// capture it.
								AwaitableCoroutine<IEnumerator, int> coroutine = null;
								IEnumerator Compute ()
								{
										yield return null;
										yield return null;
										// The result is handed over on the third step, one frame
										// before the routine ends, and the await yields 42.
										coroutine.CompleteTask (42, null);
										yield return null;
								}
								coroutine = new AwaitableCoroutine<IEnumerator, int> (Compute ());
								Assert.Equal (42, await coroutine);
						});
				}

				[Fact]
				public void AwaitableCoroutineWithResult_EndsWithExceptionCancellationOrDefault ()
				{
						Player.Run (async () => {
								IEnumerator Fail ()
								{
										yield return null;
										throw new InvalidOperationException ("routine failed");
								}
								var failed = await Assert.ThrowsAsync<InvalidOperationException> (async () => await new AwaitableCoroutine<IEnumerator, int> (Fail ()));
								Assert.Equal ("routine failed", failed.Message);

								var times = new List<float> ();
								// The routine ends without handing over a result, so the await
								// gives string's default, null.
								Assert.Null (await new AwaitableCoroutine<IEnumerator, string> (Steps (times, 2)));
								Assert.Equal (2, times.Count);

								var cancel = new CancellationTokenSource ();
								// When the token is given to the constructor instead of
								// ConfigureAwait, the awaiter sees TaskCanceledException.
								var endless = new AwaitableCoroutine<IEnumerator, int> (Steps (times, 1000), cancel.Token);
								cancel.CancelAfter (50);
								await Assert.ThrowsAsync<TaskCanceledException> (async () => await endless);
						});
				}
		}
}
