// Stand-in for GSF.Threading.ActionExtensions (Grid Solutions Framework).

using System;
using System.Threading.Tasks;

namespace GSF.Threading
{
    public static class ActionExtensions
    {
        /// <summary>
        /// Runs the action once on a background thread after the delay, returning at once.
        /// </summary>
        public static void DelayAndExecute(this Action action, int delay)
        {
            Task.Delay(delay).ContinueWith(task => action(), TaskScheduler.Default);
        }
    }
}
