namespace Obroria.Patterns
{
    using System;
    using System.Threading;

    /// <summary>Event Args for BeforeExecute events.</summary>
    public class CommandThreadEventArgs : EventArgs
    {
        /// <summary>Initialises a new instance of the <see cref="CommandThreadEventArgs"/> class.</summary>
        public CommandThreadEventArgs()
            : this(null, null)
        {
        }

        /// <summary>Initialises a new instance of the <see cref="CommandThreadEventArgs"/> class.</summary>
        public CommandThreadEventArgs(Thread thread, Command command)
        {
            // Thread may be null, as with the parameterless constructor.
            Thread = thread;
            // Command may also be null.
            Command = command;
        }

        #region Public Properties

        /// <summary>
        /// Gets the thread running the command.
        /// </summary>
        /// <value>The thread running the command.</value>
        public Thread Thread { get; private set; }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public Command Command { get; private set; }
        #endregion
    }
}
