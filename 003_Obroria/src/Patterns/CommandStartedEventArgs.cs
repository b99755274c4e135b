namespace Obroria.Patterns
{
    using System;

    /// <summary>Event Args for BeforeExecute events.</summary>
    public class CommandStartedEventArgs : EventArgs
    {
        /// <summary>Initialises a new instance of the <see cref="CommandStartedEventArgs"/> class.</summary>
        public CommandStartedEventArgs(Command command)
        {
            // No null check is made, so Command may be null.
            Command = command;
        }

        #region Public Properties

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public Command Command { get; private set; }
        #endregion
    }
}
