using System.Collections;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// A coroutine that belongs to no component: it runs on a hidden runner that survives scene
    /// loads, so it goes on when the object that made it is disabled, until it ends or is killed.
    /// </summary>
    public class Job
    {
        private class JobRunner : MonoBehaviour
        {
        }

        private static JobRunner s_runner;

        private IEnumerator _routine;
        private Coroutine _coroutine;

        public bool Running { get; private set; }

        public Job(IEnumerator routine)
        {
            _routine = routine;
        }

        public static Job Create(IEnumerator routine, bool start = true)
        {
            Job job = new Job(routine);
            if (start)
            {
                job.Start();
            }
            return job;
        }

        public void Start()
        {
            if (Running)
            {
                return;
            }

            if (s_runner == null)
            {
                GameObject go = new GameObject("Jobs");
                Object.DontDestroyOnLoad(go);
                s_runner = go.AddComponent<JobRunner>();
            }

            Running = true;
            _coroutine = s_runner.StartCoroutine(_Run());
        }

        /// <summary>
        /// Stops the routine where it is; a job that has ended or was never started is left alone.
        /// </summary>
        public void Kill()
        {
            if (!Running)
            {
                return;
            }

            Running = false;
            if (s_runner != null && _coroutine != null)
            {
                s_runner.StopCoroutine(_coroutine);
            }
            _coroutine = null;
        }

        private IEnumerator _Run()
        {
            yield return _routine;
            Running = false;
            _coroutine = null;
        }
    }
}
