// Stand-in for the way Firebase and Google sign-in tasks reach the game: their continuations run on the frame thread at the next frame.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    /// <summary>
    /// The game attaches continuations with plain Task.ContinueWith(action). That call schedules the
    /// continuation on TaskScheduler.Current as it is at the moment of the call, which outside a running
    /// task is the thread pool; nothing in the returned task can change that (checked with a small
    /// program). So each frame runs as a task on this scheduler (EngineHost.Step calls RunFrame): a
    /// ContinueWith made during a frame, or inside a continuation, is queued here, and a queued task runs
    /// through EngineHost.Post on the frame thread at the start of the next frame. The services hand back
    /// tasks that are already finished, so the game's continuation runs at the next frame.
    /// </summary>
    public sealed class FrameTaskScheduler : TaskScheduler
    {
        public static readonly FrameTaskScheduler Instance = new FrameTaskScheduler();

        /// <summary>Runs one frame's work on the calling thread as a task on this scheduler; its exception is rethrown.</summary>
        public static void RunFrame(Action frame)
        {
            var task = new Task(frame);
            task.RunSynchronously(Instance);
            if (task.IsFaulted)
                ExceptionDispatchInfo.Capture(task.Exception.InnerException).Throw();
        }

        /// <summary>
        /// A finished (or, with an error, faulted) task for a service call; warns when called outside a
        /// frame, where the caller's ContinueWith would run on the thread pool (code that calls services
        /// between frames, e.g. a test, can wrap the call in RunFrame).
        /// </summary>
        internal static Task<T> Done<T>(T result, Exception error = null)
        {
            if (TaskScheduler.Current != Instance)
                Debug.LogWarning("Service task made outside a frame: its ContinueWith runs on the thread pool.");
            return error == null ? Task.FromResult(result) : Task.FromException<T>(error);
        }

        protected override void QueueTask(Task task)
        {
            EngineHost.Post(() =>
            {
                TryExecuteTask(task);
                if (task.IsFaulted)
                    Debug.LogError(task.Exception.InnerException.ToString());
            });
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => !taskWasPreviouslyQueued && TryExecuteTask(task);

        protected override IEnumerable<Task> GetScheduledTasks() => Array.Empty<Task>();
    }
}
