using System;
using System.Threading;
namespace Obroria.Patterns
{
    public class CommandCompletedEventArgs : EventArgs
    {
        public CommandCompletedEventArgs(Command command, Thread thread = null, Exception error = null)
        {
            this.Command = command;
            Thread = thread;
            Error = error;
        }

        public Command Command { get; private set; }

        public Exception Error { get; private set; }

        //can be set to cancel the error handling
        public bool CancelErrorHandling { get; set; }

        public Thread Thread { get; private set; }


        /// <summary>
        /// This is true only when a Thread was supplied. The constructor default of null gives
        /// false.
        /// </summary>
        public bool AsyncDone { get { return Thread != null; } }
    }
}
