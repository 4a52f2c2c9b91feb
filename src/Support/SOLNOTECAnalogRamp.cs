using System;
using System.Timers;

namespace SOLNOTEC.Support
{
    public delegate void SOLNOTECAnalogChanged(ushort analog);

    public partial class SOLNOTECAnalog
    {
        /// <summary>
        /// Called under sync by raiseLower's start timer: keeps stepping every incrementTimer ms
        /// until Min or Max is reached, or until Stop, a new press or Ramp moves the generation on.
        /// </summary>
        private void ramp(bool up)
        {
            int session = timerGeneration;

            timer?.Dispose();
            timer = new Timer(Math.Max((int)incrementTimer, 1))
            {
                AutoReset = true
            };

            timer.Elapsed += (_, __) =>
            {
                lock (sync)
                {
                    if (timerGeneration != session)
                        return;

                    if (!incrementAtUShort(up))
                        cancel();
                }

                drainPendingNotifications();
            };

            timer.Start();
        }
    }
}
