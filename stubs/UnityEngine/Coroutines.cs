// Stand-in for Unity's coroutines: run to the first yield at once, then resume from the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Handle of a started routine; stays valid (and non-null) after the routine ends.</summary>
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        internal int yieldFrame;
        internal double resumeAt;
        internal WWW waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static partial class EngineLoop
    {
        static readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            MoveNext(co);
            if (!co.done) coroutines.Add(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co != null) co.done = true;
        }

        // Any yielded value waits at least for the next frame; WaitForSeconds also for the stepped clock,
        // a WWW also until its request is done. An exception ends only this routine and is logged.
        static void MoveNext(Coroutine co)
        {
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e)
            {
                co.done = true;
                Debug.LogException(e);
                return;
            }
            if (!more || co.done)
            {
                co.done = true;
                return;
            }
            object yielded = co.routine.Current;
            co.yieldFrame = Time.frameCount;
            co.resumeAt = yielded is WaitForSeconds wait ? Time.Now + wait.seconds : 0;
            co.waitFor = yielded as WWW;
        }

        // Routines keep running while their owner is inactive; they end with the owner's destruction.
        static void ResumeCoroutines()
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed)
                {
                    co.done = true;
                    continue;
                }
                if (Time.frameCount > co.yieldFrame && Time.Now >= co.resumeAt && (co.waitFor == null || co.waitFor.isDone))
                    MoveNext(co);
            }
            coroutines.RemoveAll(co => co.done);
        }
    }
}
