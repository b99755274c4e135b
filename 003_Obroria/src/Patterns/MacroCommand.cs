namespace Obroria.Patterns
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Obroria.Collections;

    /// <summary>
    /// A macro command is a command that is a composition of other commands. It's a convenient way of grouping and
    /// executing multiple commands. On <see cref="DoCore"/>, all its child commands are executed in order. On
    /// <see cref="UndoCore"/>, they are called in reverse order.
    /// </summary>
    [DataContract]
    public class MacroCommand : Command, IEnumerable<Command>
    {
        #region Init

        /// <summary>
        /// Instantiates a new <see cref="MacroCommand"/>.
        /// </summary>
        public MacroCommand()
          : this("Macro")
        {
        }

        /// <summary>
        /// Instantiates an empty <see cref="MacroCommand"/> with the specified name and <see cref="IsRepeatable"/> property.
        /// </summary>
        /// <param name="name">The name of the macro.</param>
        /// <param name="repeatable">Indicates whether <see cref="Command.Repeat"/> is supported.</param>
        public MacroCommand(string name, bool repeatable = false)
          : base(UndoBehavior.Ignore)
        {
            // Name and IsRepeatable are set after the base constructor has fixed UndoBehavior to
            // Ignore, so a macro starts at Ignore and is lowered only by Add and SetDependencies.
            Name = name;
            IsRepeatable = repeatable;
            // The list must exist before Add or DoCore runs. A macro with no children does nothing
            // on Do or Undo and keeps UndoBehavior at Ignore.
            Commands = new ListX<Command>();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// The children are serialized with the macro, so a command log holds the whole composition
        /// and not just its name.
        /// </summary>
        [DataMember]
        private ListX<Command> Commands { get; set; }

        #endregion

        #region Protected Methods and Implementation

        /// <summary>
        /// Executes the command by iterating over its child commands and calling their <see cref="Command.Do"/> methods.
        /// </summary>
        /// <returns>True if the complete macro is done, false if the user has canceled it.</returns>
        protected override bool DoCore()
        {
            // Children run in insertion order through their public Do, so each child's own history
            // and undo handling applies. An exception from one child stops the rest, and the
            // children already done stay done.
            foreach (var command in Commands)
                if (!command.Do()) return false;
            // The macro reports completion only when no child was canceled. A canceled child stops
            // the rest and cancels the macro.
            return true;
        }

        /// <summary>
        /// When undone, calls all child commands again with their <see cref="Command.Undo"/> methods in reverse order.
        /// </summary>
        protected override void UndoCore()
        {
            // Reverse order keeps the undo consistent when a later child depends on the state an
            // earlier one left behind.
            foreach (var command in Commands.ReverseOrder) command.Undo();
        }

        /// <summary>
        /// After the template's settings, the undo behavior is lowered to the children's lowest, as in Add.
        /// </summary>
        protected override void SetDependenciesCore(Command template)
        {
            base.SetDependenciesCore(template);
            foreach (var command in Commands)
                if (command.UndoBehavior < UndoBehavior)
                    UndoBehavior = command.UndoBehavior;
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Adds the specified command to the macro. The <see cref="Command.Do"/> method of the command is not called, because
        /// this is not the correct time to call it probably. Use <see cref="Command.Do"/> to execute the macro.
        /// </summary>
        /// <param name="command">The command to add.</param>
        /// <exception cref="ArgumentNullException"><paramref name="command"/> is null.</exception>
        public virtual void Add(Command command)
        {
            // A null child would fail only later, inside DoCore or UndoCore. Rejecting it here
            // keeps the list free of nulls.
            if (command == null) throw new ArgumentNullException("command");

            // Add the command to the available child commands.
            Commands.Add(command);

            // Set the undo behavior to the lowest level.
            if (command.UndoBehavior < UndoBehavior)
                UndoBehavior = command.UndoBehavior;
        }
        #endregion

        #region IEnumerable members

        /// <summary>
        /// Returns an <see cref="IEnumerator{T}"/> for this <see cref="MacroCommand"/>,
        /// so that its child commands can be enumerated.
        /// </summary>
        /// <returns>An <see cref="IEnumerator{T}"/> for this macro command's child commands.</returns>
        public IEnumerator<Command> GetEnumerator()
        {
            // The enumerator comes from the live list, so calling Add while enumerating affects
            // that enumeration.
            return Commands.GetEnumerator();
        }

        /// <summary>
        /// Returns an <see cref="System.Collections.IEnumerator"/> for this <see cref="MacroCommand"/>,
        /// so that its child commands can be enumerated.
        /// </summary>
        /// <returns>An <see cref="System.Collections.IEnumerator"/> for this macro command's child commands.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // The non-generic path forwards to the generic one so both yield the same children.
            return GetEnumerator();
        }
        #endregion
    }
}
