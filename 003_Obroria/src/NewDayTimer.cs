using System;
using System.Timers;

namespace Obroria
{
    public class NewDayTimer
    {
        private readonly Timer _timer = new Timer();
        private bool _enabled;
        private TimeSpan _delay;

        public NewDayTimer()
        {
            _delay = TimeSpan.FromSeconds(5);

            // AutoReset is off so each firing can recompute its interval. A fixed 24-hour repeat
            // would drift from midnight.
            _timer.AutoReset = false;
            _timer.Elapsed += Timer_Elapsed;
        }

        public event EventHandler Elapsed;

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    if (_enabled)
                    {
                        CalculateInterval();
                    }

                    _timer.Enabled = _enabled;
                }
            }
        }

        public TimeSpan Delay
        {
            get { return _delay; }
            set
            {
                if (_delay != value)
                {
                    _delay = value;
                    CalculateInterval();
                }
            }
        }

        public void Start()
        {
            Enabled = true;
        }

        public void Stop()
        {
            Enabled = false;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Recompute before restarting. This runs just after midnight, so the next target is
            // the following midnight plus Delay, not this one.
            if (!_enabled)
            {
                return;
            }

            CalculateInterval();
            _timer.Start();

            OnElapsed();
        }

        private void OnElapsed()
        {
            EventsHelper.Raise(Elapsed, this, EventArgs.Empty);
        }

        /// <summary>
        /// Interval is the time from now to the next local midnight plus Delay. For example, at
        /// 22:00 with a 5 s Delay it is 2 h 0 min 5 s, or 7,205,000 ms.
        /// </summary>
        private void CalculateInterval()
        {
            var now = DateTime.Now;
            var date = new DateTime(now.Year, now.Month, now.Day);

            date += TimeSpan.FromDays(1); // Next day
            date += Delay;
            _timer.Interval = date.Subtract(now).TotalMilliseconds;
        }
    }
}
