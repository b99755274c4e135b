using System;

namespace Obroria.Patterns
{
    public class CommandEventArgs : EventArgs
    {
        /// <summary>
        /// Produces arguments with a null Command, so handlers must allow for that.
        /// </summary>
        public CommandEventArgs() : this(null)
        {
            
        }

        public CommandEventArgs(Command command, bool ignoreUndoBehavior = false)
        {
            this.Command = command;
            IgnoreUndoBehavior = ignoreUndoBehavior;
        }

        public Command Command { get; private set; }

        public bool IgnoreUndoBehavior { get; private set; }
    }

    public class CommandExceptionEventArgs : CommandEventArgs
    {
        /// <summary>
        /// The exception is stored as given, and null is not rejected.
        /// </summary>
        public CommandExceptionEventArgs(Command command, Exception exception, bool ignoreUndoBehavior = false)
            : base(command, ignoreUndoBehavior)
        {
            this.Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}
