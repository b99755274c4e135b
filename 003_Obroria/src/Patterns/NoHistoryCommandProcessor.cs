namespace Obroria.Patterns
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// A command processor that, for performance reasons, does not support history management.
    /// </summary>
    public class NoHistoryCommandProcessor : CommandProcessor
    {
        #region Init

        /// <summary>
        /// Instantiates a new <see cref="NoHistoryCommandProcessor"/> with <see cref="CommandProcessor.Capacity"/> 0.
        /// </summary>
        public NoHistoryCommandProcessor()
            : base(0, 0)
        {
        }
        #endregion

        #region Protected Members

        /// <summary>
        /// The count lives here because capacity 0 leaves the base history empty.
        /// </summary>
        private int _doneCount;

        /// <summary>
        /// Provides the specific history management by incrementing the counter for <see cref="DoneCount"/>.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        protected override void UpdateHistory(Command command)
        {
            // The switch reads UndoBehavior from the command, so a null command throws here.
            switch (command.UndoBehavior)
            {
                // Only Normal commands are counted.
                case UndoBehavior.Normal: SetDoneCount(DoneCount + 1); break;
                // A Block command resets the count to 0. Ignore and other values leave it
                // unchanged.
                case UndoBehavior.Block: SetDoneCount(0); break;
                default: break;
            }
        }

        /// <summary>
        /// Updates the <see cref="_doneCount"/> field and invokes the <see cref="InformationBase.HistoryChanged"/> event.
        /// </summary>
        /// <param name="value">The value to be set for <see cref="DoneCount"/>.</param>
        private void SetDoneCount(int value)
        {
            // no change, no event
            if (_doneCount == value) return;

            // HistoryChanged is raised only when the value actually changes.
            _doneCount = value;
            OnHistoryChanged();
        }

        /// <summary>
        /// Gets the number of commands that have been done.
        /// </summary>
        public override int DoneCount { get { return _doneCount; } }

        /// <summary>
        /// Overrides <see cref="CommandProcessor"/> methods and properties without implementation.
        /// </summary>
        /// <exception cref="NotSupportedException"> always, because this method is not supported by <see cref="NoHistoryCommandProcessor"/>.</exception>
        public override int UndoneCount { get { throw new NotSupportedException(); } }

        /// <summary>
        /// Overrides <see cref="CommandProcessor"/> methods and properties without implementation.
        /// </summary>
        /// <exception cref="NotSupportedException"> always, because this method is not supported by <see cref="NoHistoryCommandProcessor"/>.</exception>
        protected override void UndoCore() { throw new NotSupportedException(); }

        /// <summary>
        /// Overrides <see cref="CommandProcessor"/> methods and properties without implementation.
        /// </summary>
        /// <exception cref="NotSupportedException"> always, because this method is not supported by <see cref="NoHistoryCommandProcessor"/>.</exception>
        protected override void RedoCore() { throw new NotSupportedException(); }

        /// <summary>
        /// Overrides <see cref="CommandProcessor"/> methods and properties without implementation.
        /// </summary>
        /// <exception cref="NotSupportedException"> always, because this method is not supported by <see cref="NoHistoryCommandProcessor"/>.</exception>
        protected override bool RepeatCore() { throw new NotSupportedException(); }

        /// <summary>
        /// Overrides <see cref="CommandProcessor"/> methods and properties without implementation.
        /// </summary>
        /// <exception cref="NotSupportedException"> always, because this method is not supported by <see cref="NoHistoryCommandProcessor"/>.</exception>
        public override void ReplayLogfile(string fileName) { throw new NotSupportedException(); }
        #endregion
    }
}
