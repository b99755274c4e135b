namespace Obroria.Patterns
{
    using System;
    using System.Collections;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Represents a history of commands that have been done or undone. The <see cref="CommandHistory"/> is based on a <see cref="CommandStack"/>.
    /// </summary>
    /// 
    /// <remarks>
    /// The <see cref="PeekDone"/>, <see cref="PeekPreviousDone"/>, <see cref="PeekUndone"/>, <see cref="Do"/>, <see cref="Undo"/> and
    /// <see cref="Redo"/> methods are exposed by the <see cref="CommandHistory"/> class to simplify the API.
    /// </remarks>
    /// 
    /// <threadsafety static="false" instance="false"/>
    internal class CommandHistory
    {
        #region Init

        /// <summary>Instantiates a new <see cref="CommandHistory"/> with the specified <paramref name="capacity"/>.</summary>
        /// <param name="capacity">The capacity of the new <see cref="CommandHistory"/>.</param>
        public CommandHistory(int capacity)
        {
            // The capacity is handed to the fixed-size stack. Once it is full, each push drops the
            // oldest done command.
            _stack = new CommandStack(capacity);
            // Every change to the stack, whether push, pop, unpop or clear, is forwarded as
            // HistoryChanged. Listeners never subscribe to the stack directly.
            _stack.StackChanged += (sender, e) => OnHistoryChanged();
        }
        #endregion
        #region Events and Event Invocators

        /// <summary>Fires when the history changed in a way that will affect the return values of the <see cref="PeekDone"/>, <see cref="PeekPreviousDone"/> or <see cref="PeekUndone"/> methods.</summary>
        public event EventHandler HistoryChanged;

        /// <summary>
        /// The analysis warnings are suppressed here because the null check on the handler happens
        /// inside EventsHelper.Raise.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "Convention")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "EventsHelper.Raise is null-safe.")]
        private void OnHistoryChanged()
        {
            // HistoryChanged is raised with EventArgs.Empty, so listeners must query the Peek
            // methods for the new state.
            EventsHelper.Raise(HistoryChanged, this, EventArgs.Empty);
        }
        #endregion
        #region Public properties

        /// <summary>The maximum number of commands that can be stored by this command history at a time. </summary>
        public int Capacity
        {
            // Capacity is taken straight from the stack, so it does not change after construction.
            get { return _stack.Capacity; }
        }

        /// <summary>The number of commands that have been done and not yet undone (or lost due to the capacity being reached). </summary>
        public int DoneCount
        {
            // This counts only the done commands that are still stored. When capacity is reached,
            // the oldest are dropped and no longer counted.
            get { return _stack.Count; }
        }

        /// <summary>The number of commands that have been undone.</summary>
        public int UndoneCount
        {
            // The undone count drops to zero on the next Do, because Push discards all undone
            // commands.
            get { return _stack.PoppedCount; }
        }

        /// <summary>Indicates whether the API for this command history instance is thread safe. </summary>
        public bool IsSynchronized
        {
            // The stack underneath is marked not thread-safe, so callers must lock SyncRoot around
            // every sequence of calls.
            get { return false; }
        }

        /// <summary>Returns an object that can be used to synchronize access to this command history. The returned object is backed by the stack used internally by this command history. </summary>
        public object SyncRoot
        {
            get { return _stack.SyncRoot; }
        }
        #endregion
        #region ICommandHistory members

        /// <summary>Clears out the history of both the done and undone commands. </summary>
        public void Clear()
        {
            // This removes the undone commands as well as the done ones, so Redo is no longer
            // possible afterwards.
            _stack.Clear();
        }

        /// <summary>Clones the stack backing this command history and returns the copy.</summary>
        /// <returns>The clone of the stack backing this command history.</returns>
        public object Clone()
        {
            // Clone returns the stack's copy and not a new CommandHistory.
            return _stack.Clone();
        }

        /// <summary>Returns an 32 bit signed integer hash code for this object.</summary>
        /// <returns>An 32 bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // The hash code follows the backing stack.
            return _stack.GetHashCode();
        }

        /// <summary>Returns the command that was done last. </summary>
        /// <returns>The command that was done last.</returns>
        public Command PeekDone()
        {
            // The result is cast to Command, so anything other than a Command pushed onto the
            // stack fails here.
            return (Command)_stack.Peek();
        }

        /// <summary>Returns the command that was done before the command that was done last if there was one. </summary>
        /// <returns>The command that was done before the command that was done last or null otherwise.</returns>
        public Command PeekPreviousDone()
        {
            // PeekPrev throws InvalidOperationException when fewer than two commands are done,
            // rather than returning null.
            return (Command)_stack.PeekPrev();
        }

        /// <summary>Returns the command that comes after the command that was done last if there is one. </summary>
        /// <returns>The command that comes after the command that was done last or null if the command that was done last was also the last one to be done.</returns>
        public Command PeekUndone()
        {
            // PeekNext throws InvalidOperationException when nothing has been undone, rather than
            // returning null.
            return (Command)_stack.PeekNext();
        }

        /// <summary>Registers the specified command as having been executed. </summary>
        /// <param name="command">The command to register.</param>
        public void Do(Command command)
        {
            // The command is only recorded here and is not executed. Recording it discards every
            // undone command.
            _stack.Push(command);
        }

        /// <summary>Undoes and returns the last command that was done. </summary>
        /// <returns>The last command that was done.</returns>
        public Command Undo()
        {
            // Undo moves the top mark back and returns the command. Calling the command's own undo
            // is left to the caller. With nothing done, it throws InvalidOperationException.
            return (Command)_stack.Pop();
        }

        /// <summary>Redoes (that means: Does) and the last command that was undone. </summary>
        /// <returns>The last command that was undone.</returns>
        public Command Redo()
        {
            // Redo returns the command that was undone most recently. With nothing undone, it
            // throws InvalidOperationException.
            return (Command)_stack.Unpop();
        }

        /// <summary>Returns an <see cref="IEnumerator"/> that cycles through the currently done commands. </summary>
        /// <returns>An <see cref="IEnumerator"/> that cycles through the currently done commands.</returns>
        public IEnumerator GetDoneEnumerator()
        {
            // This enumerator walks the done commands as the base stack defines them.
            return _stack.GetEnumerator();
        }

        /// <summary>Returns an <see cref="IEnumerator"/> that cycles through the commands that have been undone and not yet done again. </summary>
        /// <returns>An <see cref="IEnumerator"/> that cycles through the commands that have been undone and not yet done again.</returns>
        public IEnumerator GetUndoneEnumerator()
        {
            // This enumerator walks the commands between the top and the end of the undone range.
            return _stack.GetUndoneEnumerator();
        }
        #endregion

        /// <summary>
        /// Returns a string that represents the current command history.
        /// </summary>
        /// <returns>A string that represents the current command history.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "I don't care.")]
        public override string ToString()
        {
            // The output uses the format "(Done: a > b\n Undone: c)".
            return _stack.ToString();
        }

        private CommandStack _stack;
    }
}
