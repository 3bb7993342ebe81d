// Stand-in for the engine's frame loop and coroutines: Time (with the host's RunFrame), Coroutine, WaitForSeconds.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        internal static readonly List<MonoBehaviour> s_behaviours = new();
        internal static readonly List<Coroutine> s_coroutines = new();

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }
        // Simulated, so runs repeat exactly.
        public static float realtimeSinceStartup { get; private set; }

        /// <summary>The host's call: runs one frame of <paramref name="dt"/> seconds.</summary>
        public static void RunFrame(float dt)
        {
            time += dt;
            deltaTime = dt;
            frameCount++;
            realtimeSinceStartup += dt;
            s_behaviours.RemoveAll(b => !b);
            // Snapshots, so behaviours and coroutines may come and go during the frame.
            MonoBehaviour[] behaviours = s_behaviours.ToArray();
            foreach (MonoBehaviour b in behaviours)
            {
                if (!b || b.m_started || !b.m_awoken || !b.gameObject.activeInHierarchy) continue;
                b.m_started = true;
                Object.Message(b, "Start");
            }
            foreach (MonoBehaviour b in behaviours)
                if (b && b.m_started && b.gameObject.activeInHierarchy) Object.Message(b, "Update");
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                // Only a destroyed owner ends a coroutine here; the engine also stops an object's
                // coroutines when that object is deactivated.
                if (!c.m_owner) c.m_done = true;
                else if (!c.m_done && c.Due) c.Step();
            }
            s_coroutines.RemoveAll(c => c.m_done);
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour m_owner;
        readonly IEnumerator m_routine;
        internal bool m_done;
        int m_frame;
        float m_until;
        bool m_realtime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_routine = routine;
        }

        // Never in the frame it yielded in.
        internal bool Due => m_frame < Time.frameCount && (m_realtime ? Time.realtimeSinceStartup : Time.time) >= m_until;

        internal void Step()
        {
            if (!m_routine.MoveNext())
            {
                m_done = true;
                return;
            }
            m_frame = Time.frameCount;
            m_realtime = m_routine.Current is WaitForSecondsRealtime;
            // Any other yielded value resumes on the next frame. That includes a nested Coroutine,
            // which the engine instead waits on until it finishes.
            m_until = m_routine.Current switch
            {
                WaitForSeconds w => Time.time + w.m_seconds,
                WaitForSecondsRealtime w => Time.realtimeSinceStartup + w.m_time,
                _ => float.MinValue,
            };
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) => m_seconds = seconds;
    }

    public sealed class WaitForSecondsRealtime
    {
        internal readonly float m_time;
        public WaitForSecondsRealtime(float time) => m_time = time;
    }
}
