/*
 * Holds an analog level between Min and Max and moves it in three ways: a direct set through
 * updateAnalog, a press-and-hold raise or lower, and a timed Ramp to a target. A press steps once
 * and then, after startTimer, keeps moving. Level changes made while holding the sync lock
 * increase updateCount. Once the lock is released, drainPendingNotifications raises onAnalog for
 * the latest level, so several quick changes may collapse into one event. Timers are tied to
 * timerGeneration, which every cancel increments, so a tick already queued from a stopped timer
 * sees a newer generation and does nothing.
 */
using System;
using System.Timers;

namespace SOLNOTEC.Support
{
    public partial class SOLNOTECAnalog : IDisposable
    {
        /// <summary>
        /// Full-scale 16-bit levels with 658 as one percent step, used by ToCrestron and
        /// FromCrestron; 99 * 658 = 65142.
        /// </summary>
        public const ushort Crestron0Percent = 0;
        public const ushort Crestron1Percent = 658;
        public const ushort Crestron99Percent = 65142;
        public const ushort Crestron100Percent = 65535;

        public event SOLNOTECAnalogChanged onAnalog;

        private ushort min;
        private ushort max;
        private ushort incrementInterval;
        private ushort startInterval;
        private ushort current;
        private Timer timer;
        /// <summary>
        /// timerGeneration marks timer callbacks as stale. updateCount and notifiedCount differ
        /// while a change is still to be announced. draining is 1 while one thread is raising
        /// onAnalog.
        /// </summary>
        private int timerGeneration;
        private int updateCount;
        private int notifiedCount;
        private readonly object sync = new object();
        private int draining;

        public Action<string, Exception> onException;

        /// <summary>
        /// Defaults to a 0..100 range.
        /// </summary>
        public SOLNOTECAnalog()
        {
            Min = 0;
            Max = 100;
            incrementTimer = 100; // msec = 10 ticks/second
            startTimer = 250; // msec = 4 ticks/second press time to start
        }

        //  default values

        public ushort Min { get => min; set => min = value; }
        public ushort Max { get => max; set => max = value; }
        public ushort incrementTimer { get => incrementInterval; set => incrementInterval = value; }
        public ushort startTimer { get => startInterval; set => startInterval = value; }

        /// <summary>
        /// Reading or writing this property on its own raises no onAnalog; only paths through
        /// updateAnalog_locked count as a change.
        /// </summary>
        public ushort uShortValue
        {
            get { lock (sync) return current; }
            set { lock (sync) current = value; }
        }

        public override string ToString()
        {
            return $"{base.ToString()} uShortValue = {uShortValue}";
        }

        /// <summary>
        /// For both Raise and Lower, a press steps once and may start auto-repeat, and a release
        /// cancels whatever is running, including a Ramp.
        /// </summary>
        public void Raise(bool press)
        {
            if (press)
                raiseLower(true);
            else
                Stop();
        }

        public void Lower(bool press)
        {
            if (press)
                raiseLower(false);
            else
                Stop();
        }

        /// <summary>
        /// Sets the level without range checking and announces it. It does not cancel a running
        /// timer.
        /// </summary>
        public void updateAnalog(ushort analog)
        {
            lock (sync)
                updateAnalog_locked(analog);

            drainPendingNotifications();
        }

        /// <summary>
        /// Cancels any running raise, lower or ramp.
        /// </summary>
        public void Stop()
        {
            lock (sync)
                cancel();
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Steps toward target so that the whole move takes about 2 s, with ticks no faster than
        /// 150 ms. Example: 0 to 100 gives tick 20 ms, which becomes 150 ms with Round(7.5)+1 = 9
        /// steps per tick. A target outside Min..Max is clamped to it, as the steps stop there.
        /// </summary>
        public void Ramp(ushort target)
        {
            bool reached = false;
            target = Math.Min(Math.Max(target, Min), Max);

            lock (sync)
            {
                cancel();

                ushort s = uShortValue;

                // Already at the target: the value is still counted as an update, so listeners
                // hear it once.
                if (target == s)
                {
                    updateAnalog_locked(target);
                    reached = true;
                }
                else
                {
                    // Milliseconds per unit of distance, so the whole move takes about 2000 ms.
                    // For example, 0 to 10 gives 200 ms ticks of one step each.
                    double tick = 2000d / Math.Abs(target - s);

                    int steps = 1;
                    if (tick < 150)
                    {
                        steps = (int)Math.Round(150 / tick) + 1;
                        tick = 150;
                    }

                    bool up = target > s;
                    // The generation left by cancel identifies this ramp, and any later cancel
                    // makes its ticks return at once.
                    int session = timerGeneration;

                    timer = new Timer(tick)
                    {
                        AutoReset = true
                    };

                    timer.Elapsed += (_, __) =>
                    {
                        lock (sync)
                        {
                            if (timerGeneration != session)
                                return;

                            // Up to steps increments per tick, stopping early at the target so the
                            // last tick does not overshoot.
                            for (int i = 0; i < steps; i++)
                            {
                                s = uShortValue;

                                if (up ? s < target : s > target)
                                    incrementAtUShort(up);
                                else
                                    break;
                            }

                            // Reaching the target ends the ramp, so the timer is stopped and
                            // disposed from its own callback.
                            if (uShortValue == target)
                                cancel();
                        }

                        // Raised outside the lock, after this tick's increments.
                        drainPendingNotifications();
                    };

                    timer.Start();
                }
            }

            // Drained after leaving the lock so the onAnalog handler never runs while sync is
            // held.
            if (reached)
                drainPendingNotifications();
        }

        /// <summary>
        /// Maps 0..100 to 0..65535 by multiplying by 658, with the ends forced. For example, 50
        /// gives 32900, 99 gives 65142, and anything at or above 100 gives 65535.
        /// </summary>
        public static ushort ToCrestron(int percentage)
        {
            if (percentage <= 0)
                return Crestron0Percent;
            if (percentage >= 100)
                return Crestron100Percent;
            return (ushort)(percentage * Crestron1Percent);
        }

        /// <summary>
        /// Inverse of ToCrestron, rounded to nearest by adding 0.5 before truncating: 32900 gives
        /// 50, 65142 gives 99, and full scale is forced to 100.
        /// </summary>
        public static ushort FromCrestron(ushort percentage)
        {
            if (percentage == Crestron100Percent)
                return 100;
            return (ushort)(percentage / (float)Crestron1Percent + 0.5f);
        }

        /// <summary>
        /// Linear map from one range to another, truncated toward zero. For example, 5 in 0..10
        /// mapped to 0..100 gives 50.
        /// </summary>
        public static short Scale(short value, short inLow, short inHigh, short outLow, short outHigh)
        {
            if (inHigh == inLow) // avoid divide by zero
                return outLow;

            return (short)((float)(value - inLow) / (inHigh - inLow) * (outHigh - outLow) + outLow);
        }

        /// <summary>
        /// Steps one unit and holds at this instance's Max, or at Min for DecrementCrestron. The
        /// argument is returned, not stored.
        /// </summary>
        public ushort IncrementCrestron(ushort percentage)
        {
            if (percentage < Max)
                percentage++;
            return percentage;
        }

        public ushort DecrementCrestron(ushort percentage)
        {
            if (percentage > Min)
                percentage--;
            return percentage;
        }

        /// <summary>
        /// Steps once straight away. Only if that step leaves room to continue does it arm a
        /// one-shot timer of startTimer ms (at least 1) that hands over to ramp(up). A Stop or
        /// another press before it fires raises the generation, so the handover is skipped.
        /// </summary>
        private void raiseLower(bool up)
        {
            lock (sync)
            {
                cancel();

                if (incrementAtUShort(up))
                {
                    int session = timerGeneration;

                    timer = new Timer(Math.Max((int)startTimer, 1))
                    {
                        AutoReset = false
                    };

                    timer.Elapsed += (_, __) =>
                    {
                        lock (sync)
                        {
                            // ramp starts under the same lock as the generation check, so a Stop
                            // that lands first keeps it from starting.
                            if (timerGeneration != session)
                                return;

                            ramp(up);
                        }
                    };

                    timer.Start();
                }
            }

            drainPendingNotifications();
        }

        /// <summary>
        /// Callers hold sync. Moves one unit toward Max or Min, held at the bound, and reports
        /// whether another step that way is possible. With Max 100, 98 up gives 99 and true, while
        /// 99 up gives 100 and false.
        /// </summary>
        private bool incrementAtUShort(bool up)
        {
            ushort s = uShortValue;
            ushort next = up ? (s < Max ? (ushort)(s + 1) : Max) : (s > Min ? (ushort)(s - 1) : Min);

            updateAnalog_locked(next);

            return up ? next < Max : next > Min;
        }

        private void updateAnalog_locked(ushort analog)
        {
            uShortValue = analog;
            updateCount++;
        }

        /// <summary>
        /// Runs under sync. The generation is incremented even when no timer exists, so a callback
        /// already dispatched from an earlier timer still sees itself as stale.
        /// </summary>
        private void cancel()
        {
            timerGeneration++;

            if (timer == null)
                return;

            timer.Stop();
            timer.Dispose();
            timer = null;
        }

        /// <summary>
        /// Only the thread that wins the draining flag calls onAnalog; others return and leave
        /// their change to it. Each pass copies current under the lock and calls the handler
        /// outside it, so five rapid updates may produce a single callback with the latest level. A
        /// handler exception is reported and draining continues until updateCount catches up.
        /// </summary>
        private void drainPendingNotifications()
        {
            while (true)
            {
                if (System.Threading.Interlocked.CompareExchange(ref draining, 1, 0) != 0)
                    return; // another thread is draining, it will see our update

                try
                {
                    while (true)
                    {
                        ushort analog;

                        lock (sync)
                        {
                            if (updateCount == notifiedCount)
                                break;

                            notifiedCount = updateCount;
                            analog = current;
                        }

                        try
                        {
                            onAnalog?.Invoke(analog);
                        }
                        catch (Exception e)
                        {
                            onException?.Invoke($"{nameof(SOLNOTECAnalog)}.onAnalog", e);
                        }
                    }
                }
                finally
                {
                    System.Threading.Volatile.Write(ref draining, 0);
                }

                // an update may have slotted in between the final check and the release
                lock (sync)
                {
                    if (updateCount == notifiedCount)
                        break;
                }
            }
        }
    }
}
