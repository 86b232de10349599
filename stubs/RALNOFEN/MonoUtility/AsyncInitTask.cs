// Working replacement of the RALNOFEN tools library: start-up work run off the main thread by a component.
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;

namespace RALNOFEN.MonoUtility
{
    // On Start, runs ExecuteTask when PrepareRun says it is needed, and reports the outcome on the main thread.
    public abstract class AsyncInitTask : MonoBehaviour
    {
        protected abstract bool PrepareRun();

        protected abstract Task<bool> ExecuteTask();

        protected virtual void FinishedRunning(bool runSuccessful)
        {
        }

        protected virtual void Start()
        {
            if (PrepareRun())
            {
                StartCoroutine(Run());
            }
        }

        private IEnumerator Run()
        {
            Task<bool> task = ExecuteTask();
            while (!task.IsCompleted)
            {
                yield return null;
            }
            FinishedRunning(task.Status == TaskStatus.RanToCompletion && task.Result);
        }
    }
}
