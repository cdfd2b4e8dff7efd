/*
 * Carries one progress value, fixed when constructed, for event handlers.
 */
using System;

namespace DaldaVio
{
    public class HardWorkerEventArgs : EventArgs
    {
        public HardWorkerEventArgs(int progress)
        {
            this.Progress = progress;
        }
        public int Progress { get; private set; }
    }
}
