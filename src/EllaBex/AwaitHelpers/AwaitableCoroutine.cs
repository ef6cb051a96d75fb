/*
 * Lets code await a Unity coroutine or yield instruction. The constructor starts
 * IEnumeratorWrapper through the CoroutineManager singleton on the Unity scheduler. The wrapper
 * steps an IEnumerator instruction by hand, or yields any other instruction once, and checks the
 * cancellation token before each step. Completion goes through CompleteTask, which records the
 * exception, sets _isDone and hands the continuation stored by OnCompleted to the Unity scheduler.
 * The subclass with two type parameters adds a result value returned from await.
 */
using UnityEngine;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Collections;
using TeldeVik.Helpers;

namespace EllaBex.AwaitHelpers
{
		public class AwaitableCoroutine<TInstruction> : INotifyCompletion
		{
				/// <summary>
				/// Volatile so that a completion set on one thread is seen by IsCompleted and
				/// OnCompleted on another.
				/// </summary>
				protected volatile bool _isDone;
				protected Exception _exception;
				/// <summary>
				/// Shared by CompleteTask and OnCompleted, which both take it with Interlocked
				/// operations so that only one of them schedules it.
				/// </summary>
				protected Action _continuation;
				protected CancellationToken cancellationToken;
				public TInstruction Instruction { get; protected set; }
				public IEnumerator Enumerator { get; protected set; }

				/// <summary>
				/// Starts no coroutine and leaves Instruction unset, so such an instance completes
				/// only when other code calls CompleteTask.
				/// </summary>
				public AwaitableCoroutine ()
				{

				}


				public AwaitableCoroutine (TInstruction instruction, CancellationToken cancellationToken)
				{
						this.cancellationToken = cancellationToken;
						Instruction = instruction;
						// This is null when the instruction is not an IEnumerator, which selects
						// the yield-once path in IEnumeratorWrapper.
						Enumerator = Instruction as IEnumerator;
						SyncContextUtil.RunOnUnityScheduler (() => {
								SingletonGameObject<CoroutineManager>.Instance.StartCoroutine (IEnumeratorWrapper ());
						});
				}

				public AwaitableCoroutine (TInstruction instruction) : this (instruction, CancellationToken.None)
				{

				}


				/// <summary>
				/// The coroutine has already started, so the new token is only seen from the
				/// wrapper's next cancellation check onward.
				/// </summary>
				[MethodImpl (MethodImplOptions.AggressiveInlining)]
				public AwaitableCoroutine<TInstruction> ConfigureAwait (CancellationToken cancellationToken)
				{
						this.cancellationToken = cancellationToken;
						return this;
				}

				public bool IsCompleted {
						get { return _isDone; }
				}

				public TInstruction GetResult ()
				{
						// Rethrowing through ExceptionDispatchInfo keeps the original stack trace
						// of the stored exception.
						if (_exception != null)
								ExceptionDispatchInfo.Capture (_exception).Throw ();
						return Instruction;
				}

				/// <summary>
				/// Sets the exception before the task is marked done and the continuation is
				/// scheduled, so that GetResult sees it.
				/// </summary>
				public void CompleteTask (Exception e)
				{
						_exception = e;
						_isDone = true;

						// Whichever of this and OnCompleted takes the continuation schedules it.
						Action continuation = Interlocked.Exchange (ref _continuation, null);
						if (continuation != null) {
								SyncContextUtil.RunOnUnityScheduler (continuation);
						}
				}

				/// <summary>
				/// If the task is already done when this is called, the continuation is scheduled
				/// here; the subclass hook OnCompleted runs after.
				/// </summary>
				void INotifyCompletion.OnCompleted (Action continuation)
				{
						// The continuation is stored before _isDone is read, and CompleteTask sets
						// _isDone before taking the continuation, so at least one side sees the
						// other. The CompareExchange lets only one side run the continuation.
						Interlocked.Exchange (ref _continuation, continuation);
						if (_isDone && Interlocked.CompareExchange (ref _continuation, null, continuation) == continuation) {
								SyncContextUtil.RunOnUnityScheduler (continuation);
						}
						OnCompleted ();
				}

				protected virtual void OnCompleted ()
				{

				}

				protected virtual IEnumerator IEnumeratorWrapper ()
				{
						while (!_isDone) {
								// A cancelled token or a throwing enumerator ends the task with that
								// exception, so an awaiter is resumed and sees it.
								if (cancellationToken.IsCancellationRequested) {
										Debug.Log ("IsCancellationRequested");
										CompleteTask (new OperationCanceledException (cancellationToken));
										yield break;
								}

								if (Enumerator != null) {
										bool moveNext;
										try {
												moveNext = Enumerator.MoveNext ();
										} catch (Exception ex) {
												CompleteTask (ex);
												yield break;
										}
										if (moveNext) {
												Debug.Log ("Enumerator.MoveNext " + Time.time);
												// Each value the enumerator yields is handed to
												// Unity, which waits on it before the next MoveNext.
												yield return Enumerator.Current;
										} else {
												CompleteTask (null);
										}
								} else {
										// An instruction that is not an enumerator, such as a
										// YieldInstruction, is handed to Unity once, and the task
										// completes when Unity resumes the coroutine.
										yield return Instruction;

										CompleteTask (null);
								}
						}
				}

				public AwaitableCoroutine<TInstruction> GetAwaiter ()
				{
						return this;
				}
		}

		/// <summary>
		/// Variant that carries a result and completes with a TaskCanceledException,
		/// not the base's OperationCanceledException, when cancelled.
		/// </summary>
		public class AwaitableCoroutine<TInstruction, TResult> : AwaitableCoroutine<TInstruction>
		{
				/// <summary>
				/// This stays at default unless CompleteTask(result, e) is called, because the
				/// wrapper's normal completion uses the base CompleteTask with one argument, which
				/// leaves it unchanged.
				/// </summary>
				private TResult _result;

				public AwaitableCoroutine (TInstruction instruction) : base (instruction)
				{

				}

				public AwaitableCoroutine (TInstruction instruction, CancellationToken cancellationToken) : base (instruction, cancellationToken)
				{

				}

				/// <summary>
				/// Returning the derived type makes await bind to this class's GetResult, so await
				/// yields TResult rather than the instruction.
				/// </summary>
				public new AwaitableCoroutine<TInstruction, TResult> GetAwaiter ()
				{
						return this;
				}

				public TResult GetResult ()
				{
						if (_exception != null)
								ExceptionDispatchInfo.Capture (_exception).Throw ();
						return _result;
				}

				public void CompleteTask (TResult result, Exception e)
				{
						_exception = e;
						_result = result;
						_isDone = true;

						Action continuation = Interlocked.Exchange (ref _continuation, null);
						if (continuation != null) {
								SyncContextUtil.RunOnUnityScheduler (continuation);
						}
				}

				protected override IEnumerator IEnumeratorWrapper ()
				{
						bool moveNext = false;

						while (!_isDone) {

								if (cancellationToken.IsCancellationRequested) {
										Debug.Log ("IsCancellationRequested");
										// No yield break is needed here: _isDone is now set, so
										// the while condition ends the wrapper.
										CompleteTask (default (TResult), new TaskCanceledException ("Task was cancelled"));
								} else if (Enumerator != null) {
										try {
												moveNext = Enumerator.MoveNext ();
										} catch (Exception ex) {
												CompleteTask (default (TResult), ex);
										}

										// Stops after a MoveNext that threw, since that exception
										// has already completed the task.
										if (_isDone) {
												yield break;
										}

										if (moveNext) {
												yield return Enumerator.Current;
										} else {
												CompleteTask (null);
										}
								} else {
										yield return Instruction;

										CompleteTask (null);
								}
						}
				}
		}
}
