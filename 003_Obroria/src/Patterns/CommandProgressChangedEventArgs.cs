namespace Obroria.Patterns
{
    using System;

    /// <summary>Event Args for BeforeExecute events.</summary>
    public class CommandProgressChangedEventArgs : EventArgs
    {
        /// <summary>Initialises a new instance of the <see cref="CommandProgressChangedEventArgs"/> class.</summary>
        public CommandProgressChangedEventArgs(Command command, double progress)
        {
            // The command may be null, because the args do not check it.
            Command = command;
            // No range is enforced, so the value is passed through as given.
            ProgressPercentage = progress;
        }

        #region Public Properties

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public Command Command { get; private set; }

        /// <summary>Gets the progress percentage.</summary>
        /// <value>The progress percentage.</value>
        public double ProgressPercentage { get; private set; }
        #endregion
    }
}
