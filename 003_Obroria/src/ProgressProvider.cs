/*
 * Tracks a task's progress as a percentage from 0 to 100, tied to a duration and an elapsed time.
 * Setting the elapsed time or the duration recomputes the percentage, and setting the percentage
 * recomputes the elapsed time. Reaching 100 while progress is defined marks the provider finished,
 * and on finishing the duration is set to the elapsed time. The subclass drives the percentage
 * from a background worker toward an expected execution time in milliseconds and reaches 100 only
 * through Finish.
 */
using System;
using System.ComponentModel;
using Obroria.ComponentModel;

namespace Obroria
{
    /// <summary>
    /// Provide prime support of <see cref="IProgressProvider"/> interface.
    /// </summary>
    public class ProgressProvider : ProgressProviderBase
    {
        private TimeSpan _duration;
        private TimeSpan _elapsedTime;

        private double _progress;
        private bool _isDefined;
        
        public ProgressProvider(string statusText = "")
            : base(statusText)
        {
            this._isDefined = true;
        }

        public override TimeSpan Duration
        {
            get { return this._duration; }
            set
            {
                if (_duration != value)
                {
                    this._duration = value;
                    this.UpdateProgress();
                    this.OnChanged();
                }
            }
        }

        public override TimeSpan ElapsedTime
        {
            get { return this._elapsedTime; }
            set
            {
                this._elapsedTime = value;
                this.UpdateProgress();
                // Raises Changed on every assignment, even when the value is unchanged.
                this.OnChanged();
            }
        }

        public override TimeSpan RemainingTime
        {
            get
            {
                if (Duration <= ElapsedTime)
                    return TimeSpan.Zero;

                return Duration - ElapsedTime;
            }
        }

        public override double Progress
        {
            get { return this._progress; }
            set
            {
                // Clamps to 0..100; the elapsed time then follows, so Progress 25 with a 10 s
                // Duration gives 2.5 s.
                value = Math.Max(0, Math.Min(value, 100));
                if (this._progress == value) return;

                this._progress = value;
                // Writes the field rather than ElapsedTime, so UpdateProgress does not recompute
                // the percentage just set.
                this._elapsedTime = TimeSpan.FromTicks((long)((value / 100) * (Duration.Ticks)));
                this.OnChanged();

                if (this._progress == 100 && this._isDefined)
                    IsFinished = true;
            }
        }

        public override bool IsDefined
        {
            get { return this._isDefined; }
            set
            {
                if (_isDefined != value)
                {
                    this._isDefined = value;
                    if (this._isDefined)
                    {
                        // Becoming defined at 100 finishes the provider; becoming undefined always
                        // clears the finished state.
                        if (this._progress == 100)
                            this.IsFinished = true;
                    }
                    else
                    {
                        this.IsFinished = false;
                    }
                    this.OnChanged();
                }
            }
        }

        public override void Reset()
        {
            this.IsDefined = true;
            this.Progress = 0;
            this.IsFinished = false;
        }

        public override void Finish()
        {
            this.IsDefined = true;
            this.Progress = 100;
            this.IsFinished = true;
        }

        private void UpdateProgress()
        {
            // An elapsed time of 15 s over a 10 s Duration gives min(150, 100) = 100; a zero
            // Duration yields 0.
            _progress = Duration.Ticks > 0 ? Math.Min(100.0 * ElapsedTime.Ticks / Duration.Ticks, 100) : 0;
            if (_progress == 100 && this._isDefined)
                this.IsFinished = true;
        }

        public void UpdateFrom(IProgressProvider provider)
        {
            // Only the defined state, duration and elapsed time are compared, so a change in
            // progress alone is not copied.
            if (this.IsDefined == provider.IsDefined &&
                this._duration == provider.Duration &&
                this._elapsedTime == provider.ElapsedTime)
            {
                return;
            }

            // Fields are written directly so that one Changed is raised at the end instead of one
            // per property; setting IsFinished may still raise Finished.
            this._isDefined = provider.IsDefined;
            this._duration = provider.Duration;
            this._elapsedTime = provider.ElapsedTime;
            this._progress = provider.Progress;
            this.IsFinished = provider.IsFinished;

            this.OnChanged();
        }

        protected override void OnFinished()
        {
            // Makes the duration match the time actually spent, so RemainingTime is zero after
            // finishing.
            Duration = ElapsedTime;
            base.OnFinished();
        }
    }

    public class AutomaticIncreaseProgressProvider : ProgressProvider
    {
        private Worker _progressWorker;

        public AutomaticIncreaseProgressProvider(TimeSpan executionDuration)
            : base("")
        {
            // Stored in whole milliseconds, with fractions truncated.
            this.ExecutionDuration = (int) executionDuration.TotalMilliseconds;
        }

        public AutomaticIncreaseProgressProvider(int executionDuration)
            : base("")
        {
            this.ExecutionDuration = executionDuration;
        }

        public int ExecutionDuration { get; private set; }

        public override void Reset()
        {
            base.Reset();

            // Each Reset creates and starts a new worker and records the start time in
            // Environment.TickCount milliseconds.
            _progressWorker = new Worker();
            _progressWorker.WorkerSupportsCancellation = true;
            _progressWorker.DoWork += new DoWorkEventHandler(ProgressWorkerDoWork);
            _progressWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProgressWorkerCompleted);
            _startTimeTicks = Environment.TickCount;

            _progressWorker.RunWorkerAsync();
        }

        public override void Finish()
        {
            // The worker is created by Reset, so there is none to cancel before the first Reset.
            _progressWorker?.Cancel();
            base.Finish();
        }

        void ProgressWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Keeps the measured run time so that a later Reset estimates from it.
            this.ExecutionDuration = Environment.TickCount - _startTimeTicks;
        }
        int _startTimeTicks;

        void ProgressWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            while (!_progressWorker.CancellationPending)
            {
                int elapsedMilliseconds = Environment.TickCount - _startTimeTicks;
                // Example: an ExecutionDuration of 2000 with 500 ms elapsed gives 25. The value is
                // capped at 99, so only Finish reaches 100 and finishes.
                float value = this.ExecutionDuration == 0 ? 0 : (float)elapsedMilliseconds / this.ExecutionDuration * 100;
                this.Progress = Math.Min(value, 99);
            }
        }
    }
}
