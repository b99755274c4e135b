namespace Obroria.Patterns
{
    using System;
    using static Obroria.Collections.FixedStack;

    /// <summary>
    /// Represents a stack for <see cref="Command"/>s. The most recent command that has been done is on the top.. If commands
    /// are added after the top command had been undone, the commands that have been undone will be removed.
    /// </summary>
    /// 
    /// <remarks>
    /// The following rules apply on this stack:
    /// <list type="bullet">
    /// <item>The <see cref="Peek"/> method will return the command that was done last.</item>
    /// <item>The <see cref="Pop"/> method will return the command that has been done last and mark it as undone.</item>
    /// <item>When a command is pushed after <see cref="Pop"/> was called, the command that has been undone will be removed.</item>
    /// <item>The <see cref="Unpop"/> method will return the command that has been undone last and mark it as done.</item>
    /// </list>
    /// </remarks>
    /// 
    /// <threadsafety instance="false"/>
    class CommandStack : FixedStackBase
    {
        #region Init

        /// <summary>Instantiates a new <see cref="CommandStack"/> by the specified capacity.</summary>
        /// <param name="capacity">The maximum number of commands that are recorded in the stack.</param>
        public CommandStack(int capacity)
          : base(capacity)
        {
        }
        #endregion
        #region Public properties

        /// <summary>
        /// Gets a value indicating how many commands were popped.
        /// </summary>
        public virtual int PoppedCount
        {
            // _toptop marks the end of the undone range in the ring buffer. Top marks the end of
            // the done range.
            get
            {
                // The distance wraps around the ring. For example, with Length 5, Top 4 and
                // _toptop 1, the count is 5 - 4 + 1 = 2.
                return _toptop >= Top
                            ? _toptop - Top
                            : Stack.Length - Top + _toptop;
            }
        }
        #endregion
        #region Events

        /// <summary>
        /// StackChanged is raised after every mutating call so that CommandHistory can relay it.
        /// </summary>
        public event EventHandler StackChanged;
        #endregion

        /// <summary>
        /// Clears all command from this stack, including the commands that had been popped.
        /// </summary>
        public override void Clear()
        {
            // _toptop is reset together with the base state, so no undone range remains past the
            // cleared top.
            _toptop = 0;
            base.Clear();
        }

        /// <summary>
        /// Pushes a new command, removing the commands that had been undone.
        /// </summary>
        /// <param name="obj">The command to push.</param>
        public override void Push(object obj)
        {
            // When the stack is full, the bottom moves forward one slot, so the oldest command is
            // overwritten.
            if (Count == Capacity)
                Bottom = NextIndex(Bottom);
            // The new command overwrites the slot of the first undone command, if there is one.
            Stack[Top] = obj;
            Top = NextIndex(Top);
            // The undone range becomes empty, so Redo after a new Do throws.
            _toptop = Top; // Reset the end for undone commands
            OnStackChanged();
        }

        /// <summary>
        /// Pops the command that has been done last and marks it as undone.
        /// </summary>
        /// <returns>The command that has been undone.</returns>
        public override object Pop()
        {
            // An empty stack is checked first, so Top never moves below Bottom.
            if (Count == 0)
                throw new InvalidOperationException();
            // Only Top moves. The popped command stays in its slot so that Unpop can restore it.
            Top = PrevIndex(Top);
            OnStackChanged();
            // The event is raised before the return. Handlers that peek therefore already see the
            // command as undone.
            return Stack[Top];
        }

        /// <summary>
        /// Unpops (that means: redoes) the command that has been undone last and marks it as done.
        /// </summary>
        /// <returns>The command that has been redone.</returns>
        public virtual object Unpop()
        {
            // When Top equals _toptop, there is nothing left to redo.
            if (Top == _toptop)
                throw new InvalidOperationException();
            // The command is read before Top advances, because afterwards Top points past it.
            object command = Stack[Top];
            Top = NextIndex(Top);
            OnStackChanged();
            return command;
        }

        /// <summary>
        /// Returns the command that was done before the command that was done last if there was one.
        /// </summary>
        /// <returns>The command that was done before the command that was done last.</returns>
        public virtual object PeekPrev()
        {
            // At least two done commands are needed for a previous one to exist.
            if (Count <= 1)
                throw new InvalidOperationException();
            // PrevIndex(Top) is the last done command, so one more step back gives the command
            // before it.
            return Stack[PrevIndex(PrevIndex(Top))];
        }

        /// <summary>
        /// Returns the command that comes after the command that was done last if there is one.
        /// </summary>
        /// <returns>The command that comes after the command that was done last.</returns>
        public virtual object PeekNext()
        {
            if (Top == _toptop)
                throw new InvalidOperationException();
            // The slot at Top holds the first undone command while Top is not equal to _toptop.
            return Stack[Top];
        }

        /// <summary>
        /// Returns an enumerator that enumerates the commands that have been undone and not yet done again.
        /// </summary>
        /// <returns>An enumerator that enumerates the commands that have been undone and not yet done again.</returns>
        public virtual System.Collections.IEnumerator GetUndoneEnumerator()
        {
            // The enumerator reads Top and _toptop live, so changing the stack while enumerating
            // changes the results.
            return new UndoneEnumerator(this);
        }

        /// <summary>
        /// Returns a string that represents the command stack.
        /// </summary>
        /// <returns>A string that represents the command stack.</returns>
        public override string ToString()
        {
            // The string is built by concatenation, so the cost grows with the square of the
            // number of commands.
            string str = "(Done:   ";
            for (int i = Bottom; i != Top; i = NextIndex(i))
            {
                Object o = Stack[i];
                str += (o == null ? "null" : o.ToString()) + " > ";
            }
            // This removes the trailing " > ". When nothing is done, it cuts into the "(Done:   "
            // label instead.
            str = str.Remove(str.Length - 3, 3) + "\n Undone: ";
            // The undone commands are listed from the newest undone back toward Top.
            for (int i = PrevIndex(_toptop); i != PrevIndex(Top); i = PrevIndex(i))
            {
                Object o = Stack[i];
                str += (o == null ? "null" : o.ToString()) + " > ";
            }
            // The trailing separator is removed in the same way for the undone part.
            str = str.Remove(str.Length - 3, 3) + ")";
            return str;
        }

        /// <summary>
        /// Raises the <see cref="StackChanged"/> event.
        /// </summary>
        protected virtual void OnStackChanged()
        {
            // EventsHelper.Raise allows the event to have no subscribers.
            EventsHelper.Raise(StackChanged, this, EventArgs.Empty);
        }

        #region Private Members

        /// <summary>
        /// Enumerates the undone commands backwards.
        /// </summary>
        private class UndoneEnumerator : System.Collections.IEnumerator
        {
            /// <summary>
            /// The enumerator starts one slot before Top, so the first MoveNext lands on the first
            /// undone slot.
            /// </summary>
            public UndoneEnumerator(CommandStack stack)
            {
                _stack = stack;
                // _index is not wrapped here. At Top 0 it becomes -1, and NextIndex is expected to
                // carry it forward.
                _index = _stack.Top - 1;
            }

            #region IEnumerator members

            /// <summary>
            /// Indicates if there's another element in the collection.
            /// </summary>
            /// <returns>True if there's another element, otherwise false.</returns>
            public bool MoveNext()
            {
                // The enumeration ends on the slot just before _toptop, which is the last undone
                // command.
                if (_stack.NextIndex(_index) == _stack._toptop)
                    return false;
                _index = _stack.NextIndex(_index);
                return true;
            }

            /// <summary>
            /// Resets the enumerator so that it can enumerate again from the start.
            /// </summary>
            /// <threadsafety static="true" instance="true"/>
            public void Reset()
            {
                // Reset returns to the same starting point as the constructor, using the current
                // Top.
                _index = _stack.Top - 1;
            }

            /// <summary>
            /// Current before the first MoveNext reads Stack[Top - 1], which is the last done
            /// command and not an undone one.
            /// </summary>
            public object Current { get { return _stack.Stack[_index]; } }
            #endregion
            #region Private Members

            CommandStack _stack;
            int _index;
            #endregion
        }
        #endregion

        // Variables for private use
        int _toptop;
    }
}
