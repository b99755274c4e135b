/*
 * Serves as the base for progress providers: it keeps the status text and the finished flag and
 * raises Changed, Finished and StatusTextChanged through EventsHelper.Raise. Subclasses supply the
 * progress, the timing and the Reset and Finish behavior.
 */
using System;

namespace Obroria
{
    public abstract class ProgressProviderBase : IProgressProvider
    {
        private string _statusText;
        private bool _isFinished;

        /// <summary>
        /// Occurs when <see cref="ProgressProviderBase"/> are changed.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Occurs when the execution is finished.
        /// </summary>
        public event EventHandler Finished;

        public event EventHandler StatusTextChanged;

        public bool IsFinished
        {
            get { return this._isFinished; }
            protected set
            {
                // Finished is raised only on a change from false to true, and the field is set
                // before OnFinished runs. A subclass that sets IsFinished again from OnFinished,
                // as ProgressProvider can through its Duration setter, hits this check and does
                // not recurse.
                if (this._isFinished != value)
                {
                    this._isFinished = value;
                    if (this._isFinished)
                        this.OnFinished();
                }
            }
        }

        public abstract bool IsDefined { get; set; }

        public abstract TimeSpan Duration { get; set; }

        public abstract TimeSpan ElapsedTime { get; set; }

        public abstract TimeSpan RemainingTime { get; }

        public virtual string StatusText
        {
            get { return this._statusText; }
            set
            {
                // Raises StatusTextChanged only when the text differs; Changed is not raised.
                if (this._statusText != value)
                {
                    this._statusText = value;
                    this.OnStatusTextChanged();
                }
            }
        }

        public abstract double Progress { get; set; }

        /// <summary>
        /// The initial text is stored without raising StatusTextChanged.
        /// </summary>
        protected ProgressProviderBase(string statusText = "")
        {
            this._statusText = statusText;
        }

        protected virtual void OnChanged()
        {
            EventsHelper.Raise(Changed, this, EventArgs.Empty);
        }

        protected virtual void OnStatusTextChanged()
        {
            EventsHelper.Raise(StatusTextChanged, this, EventArgs.Empty);
        }

        protected virtual void OnFinished()
        {
            EventsHelper.Raise(this.Finished, this, EventArgs.Empty);
        }

        public abstract void Reset();

        public abstract void Finish();
    }
}
