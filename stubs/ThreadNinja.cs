// Small replacement for Thread Ninja (namespace CielaSpike): the routine starts on a worker thread;
// after Ninja.JumpToUnity it goes on in the player loop, after Ninja.JumpBack on a worker again.
// A worker step runs while the frame goes on; the routine waits for it at the next frame.
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;

namespace CielaSpike
{
    public static class Ninja
    {
        public static readonly object JumpToUnity = new object(), JumpBack = new object();
    }

    public static class ThreadNinjaMonoBehaviourExtensions
    {
        public static void StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine) => behaviour.StartCoroutine(Run(routine));

        static IEnumerator Run(IEnumerator routine)
        {
            var onWorker = true;
            while (true)
            {
                if (onWorker)
                {
                    var step = Task.Run(routine.MoveNext);
                    yield return null;
                    if (!step.Result)
                        yield break;
                }
                else if (!routine.MoveNext())
                    yield break;

                if (routine.Current == Ninja.JumpToUnity || routine.Current == Ninja.JumpBack)
                    onWorker = routine.Current == Ninja.JumpBack;
                else
                    yield return routine.Current;
            }
        }
    }
}
