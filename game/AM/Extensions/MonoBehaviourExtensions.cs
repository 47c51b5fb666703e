/*
 * Coroutine helpers for MonoBehaviour: run an action after a delay, or run a coroutine while
 * recording the last value it yielded. CoroutineWithResult starts its wrapper coroutine on the
 * owner as soon as it is constructed.
 */
#region

using System;
using System.Collections;
using UnityEngine;

#endregion

namespace AM.Extensions
{
    /// <summary>
    /// Extensions for Unity's MonoBehaviour helping you to work with coroutines.
    /// </summary>
    public static class MonoBehaviourExtensions
    {
        /// <summary>
        /// Coroutine with result for which you can write
        /// var coroutineResult = this.StartCoroutineWithResult(myCoroutine(myArg1, myArg2));
        /// yield return coroutineResult.coroutine;
        /// object result = coroutineResult.result
        /// </summary>
        public static CoroutineWithResult StartCoroutineWithResult(this MonoBehaviour self, IEnumerator coroutine)
        {
            return new CoroutineWithResult(self, coroutine);
        }

        public static Coroutine InvokeAction(this MonoBehaviour self, float delay, Action action)
        {
            return self.StartCoroutine(InvokeActionCoroutine(delay, action));
        }

        private static IEnumerator InvokeActionCoroutine(float delay, Action action)
        {
            // WaitForSeconds waits the given delay before the action runs.
            yield return new WaitForSeconds(delay);
            action();
        }
    }

    public class CoroutineWithResult
    {
        /// <summary>
        /// Callers yield this handle to wait until the wrapped coroutine finishes.
        /// </summary>
        public Coroutine coroutine { get; private set; }
        /// <summary>
        /// Holds the latest value the target yielded. Once the coroutine finishes, this is the
        /// final value.
        /// </summary>
        public object result;
        private IEnumerator target;

        public CoroutineWithResult(MonoBehaviour owner, IEnumerator target)
        {
            this.target = target;
            this.coroutine = owner.StartCoroutine(Run());
        }

        private IEnumerator Run()
        {
            // Steps the target by hand so that each yielded value can be inspected before it is
            // passed to Unity.
            while (target.MoveNext())
            {
                result = target.Current;

                // A yielded Exception ends the run and stays in result for the caller to check.
                if (result is Exception)
                    yield break;

                yield return result;
            }
        }
    }
}
