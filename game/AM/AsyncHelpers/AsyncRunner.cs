/*
 * Runs enumerator-based work as Unity coroutines on one shared component and tracks each run
 * through an AsyncTask handle. The static helpers wrap actions, delays and sequences into
 * enumerators. RunTask then registers a descriptor, starts the coroutine through task.Run, and
 * attaches a done callback that disposes the task. AsyncTask.Dispose calls back into KillTask,
 * which drops the descriptor. A lock-guarded queue lets other threads hand over actions, and
 * LateUpdate drains it on the main thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AM.AsyncHelpers
{
    public sealed class AsyncRunner : Singleton<AsyncRunner>, ITasksHolder
    {
        /// <summary>
        /// Pairs a task with the coroutine driving it, so KillTask can stop that coroutine.
        /// </summary>
        public class TaskDescriptor
        {
            public AsyncTask Task;
            public Coroutine Coroutine;
        }

        /// <summary>
        /// Keyed by the task itself; entries are added in CreateTask and removed only in KillTask,
        /// which AsyncTask.Dispose also reaches through its owner.
        /// </summary>
        private Dictionary<AsyncTask, TaskDescriptor> m_Tasks = new Dictionary<AsyncTask, TaskDescriptor>();
        /// <summary>
        /// Other threads reach this queue through RunActionOnMainThread, so every access locks on
        /// the queue object.
        /// </summary>
        private readonly Queue<Action> m_mainThreadActionQueue = new Queue<Action>();

        /// <summary>
        /// Queued actions run in enqueue order during the next LateUpdate; a null action is
        /// accepted and skipped when the queue is drained.
        /// </summary>
        public static void RunActionOnMainThread(Action action)
        {
            lock (Instance.m_mainThreadActionQueue)
            {
                Instance.m_mainThreadActionQueue.Enqueue(action);
            }
        }

        /// <summary>
        /// The sequence hands each enumerator out as its yielded value, in array order.
        /// </summary>
        public static AsyncTask RunSequence(params IEnumerator[] asyncLogics)
        {
            return Run(MakeSequence(asyncLogics));
        }

        /// <summary>
        /// The action is wrapped in a one-step enumerator, so it runs inside the coroutine only
        /// after the delay has passed.
        /// </summary>
        public static AsyncTask RunDelayed(Action asyncAction, float delaySeconds)
        {
            return RunDelayed(MakeEnumerator(asyncAction), delaySeconds);
        }

        public static AsyncTask RunDelayed(IEnumerator asyncLogic, float delaySeconds)
        {
            return Run(MakeDelayed(asyncLogic, delaySeconds));
        }

        public static AsyncTask Run(IEnumerator asyncLogic)
        {
            return Instance.RunTask(asyncLogic);
        }

        public static void Kill(AsyncTask task)
        {
            Instance.KillTask(task);
        }

        /// <summary>
        /// The descriptor is registered before its coroutine exists; RunTask fills in Coroutine
        /// right after.
        /// </summary>
        private TaskDescriptor CreateTask()
        {
            var descriptor = new TaskDescriptor
            {
                Task = new AsyncTask(this)
            };

            m_Tasks.Add(descriptor.Task, descriptor);
            return descriptor;
        }

        public AsyncTask RunTask(IEnumerator asyncLogic)
        {
            var descriptor = CreateTask();
            var task = descriptor.Task;
            // StartCoroutine runs the task's enumerator up to its first yield at once. Logic that
            // ends without yielding has finished before the next line, so AttachDoneCallback then
            // sees IsActive false and disposes immediately.
            descriptor.Coroutine = StartCoroutine(task.Run(asyncLogic));
            // Disposing on completion is what unregisters the task, because Dispose calls
            // KillTask.
            task.AttachDoneCallback(() => task.Dispose());
            return task;
        }

        public void KillTask(AsyncTask task)
        {
            // Unknown or already removed tasks return here, which also ends the re-entry:
            // task.Dispose below calls KillTask again and finds no entry.
            if (!m_Tasks.ContainsKey(task))
            {
                return;
            }

            var descriptor = m_Tasks[task];
            // The entry must be gone before Dispose, since Dispose calls back into this method.
            m_Tasks.Remove(task);

            // An inactive task's coroutine has already ended, so only a running one is stopped.
            if (task.IsActive)
            {
                StopCoroutine(descriptor.Coroutine);
            }

            task.Dispose();
        }

        /// <inheritdoc />
        protected override void OnFinalize()
        {
            if (m_Tasks.Count <= 0)
            {
                return;
            }

            // Keys are copied first because each Dispose calls KillTask, which removes entries
            // from m_Tasks during the loop.
            var tasks = m_Tasks.Keys.ToArray();
            foreach (var task in tasks)
            {
                task.Dispose();
            }
        }

        // ReSharper disable once UnusedMember.Local
        private void LateUpdate()
        {
            // Actions run while the lock is held. Other threads block until the queue is empty. An
            // action that queues another on this thread re-enters the lock, and its action runs in
            // the same pass.
            lock (Instance.m_mainThreadActionQueue)
            {
                while (Instance.m_mainThreadActionQueue.Count > 0)
                {
                    var action = Instance.m_mainThreadActionQueue.Dequeue();
                    action?.Invoke();
                }
            }
        }

        /// <summary>
        /// WaitForSeconds follows Unity's scaled time, so a time scale of zero holds the delay.
        /// </summary>
        public static IEnumerator MakeDelayed(IEnumerator asyncLogic, float delaySeconds)
        {
            yield return new WaitForSeconds(delaySeconds);
            yield return asyncLogic;
        }
        
        /// <summary>
        /// An iterator body is deferred, so the action runs on the first MoveNext, not when the
        /// enumerator is made.
        /// </summary>
        public static IEnumerator MakeEnumerator(Action asyncAction)
        {
            asyncAction?.Invoke();
            yield break;
        }

        public static IEnumerator MakeSequence(params IEnumerator[] asyncLogics)
        {
            foreach (var asyncLogic in asyncLogics)
            {
                yield return asyncLogic;
            }
        }
    }
}
