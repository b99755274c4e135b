using System;

namespace Obroria
{
    /// <summary>
    /// Defines a generic provider for progress information.
    /// </summary>
    public interface IProgressProvider
    {
        
        #region events

        /// <summary>
        /// Occurs whenever the progress changed.
        /// </summary>
        event EventHandler Changed;

        /// <summary>
        /// Occurs whenever the progress has finished.
        /// </summary>
        event EventHandler Finished;

        /// <summary>
        /// Occurs when value of the StatusText property changes.
        /// </summary>
        event EventHandler StatusTextChanged;

        #endregion

        #region properties

        /// <summary>
        /// Gets a value indicating whether the progress is defined (i.e., behind SetRange).
        /// </summary>
        bool IsDefined { get; }

        /// <summary>
        /// Gets a value indicating whether the processing is finished.
        /// </summary>
        bool IsFinished { get; }

        /// <summary>
        /// Gets the duration of the progress.
        /// </summary>
        TimeSpan Duration { get; }

        /// <summary>
        /// Gets the elapsed time of the progress.
        /// </summary>
        TimeSpan ElapsedTime { get; }

        /// <summary>
        /// Gets the remaining time of the progress.
        /// </summary>
        TimeSpan RemainingTime { get; }

        /// <summary>
        /// Gets the progress value.
        /// </summary>
        double Progress { get;  }

        /// <summary>
        /// Gets the text information about current progress value and state (e.g. for displaying on time bar).
        /// </summary>
        string StatusText { get;  }

        #endregion

        #region methods

        /// <summary>
        /// Invalidates the progress display.
        /// </summary>
        void Reset();

        /// <summary>
        /// Sets the progress to the completion status without receiving an event.
        /// </summary>
        void Finish();

        #endregion
    }
}
