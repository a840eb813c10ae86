// Stand-in for Unity's player loop: Time, coroutines and their yield instructions, and the frame
// step, which is the stand-in's own (Unity runs its loop itself).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Scaled seconds since the start.
        /// </summary>
        public static float time { get; internal set; }

        /// <summary>
        /// The last frame's length times timeScale.
        /// </summary>
        public static float deltaTime { get; internal set; }

        public static float timeScale { get; set; } = 1f;
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        private float resumeAt;

        internal bool stopped;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            routines.Push(routine);
        }

        internal bool Done => stopped || routines.Count == 0 || owner.destroyed;

        /// <summary>
        /// Runs until the next yield that waits: null waits a frame, WaitForSeconds waits scaled
        /// time, and a yielded IEnumerator runs nested before the outer routine goes on.
        /// </summary>
        internal void Advance()
        {
            if (Time.time < resumeAt)
                return;
            while (!Done)
            {
                var routine = routines.Peek();
                if (!routine.MoveNext())
                {
                    routines.Pop();
                    continue;
                }
                switch (routine.Current)
                {
                    case IEnumerator nested:
                        routines.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        resumeAt = Time.time + wait.seconds;
                        return;
                    default:
                        return;
                }
            }
        }
    }

    /// <summary>
    /// The stand-in's own: the host steps frames and can end the scene.
    /// </summary>
    public static class Host
    {
        internal static List<Coroutine> Coroutines = new List<Coroutine>();

        /// <summary>
        /// One frame of the given unscaled length: input, Start for new behaviours, Update, then
        /// coroutines.
        /// </summary>
        public static void Step(float seconds)
        {
            Input.NextFrame();
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;
            foreach (var behaviour in MonoBehaviour.Live.ToArray())
            {
                if (behaviour.destroyed || !behaviour.awoken || !behaviour.gameObject.activeInHierarchy)
                    continue;
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.Send("Start");
                }
                behaviour.Send("Update");
            }
            foreach (var coroutine in Coroutines.ToArray())
                coroutine.Advance();
            Coroutines.RemoveAll(c => c.Done);
        }

        /// <summary>
        /// Ends the scene: every object is destroyed, and the clock and input start again.
        /// </summary>
        public static void Reset()
        {
            foreach (var behaviour in MonoBehaviour.Live)
                behaviour.gameObject.DestroyAll();
            MonoBehaviour.Live.Clear();
            Coroutines.Clear();
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.timeScale = 1f;
            Input.SetPointer(false, Vector3.zero);
            Input.NextFrame();
            Input.NextFrame();
        }
    }
}
