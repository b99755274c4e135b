namespace Obroria.Patterns
{
    /// <summary>
    /// Represents the undo behavior.
    /// </summary>
    public enum UndoBehavior
    {
        /// <summary>
        /// Execution of an action is blocked.
        /// </summary>
        Block,

        /// <summary>
        /// Execution of an action is done in normal mode, so that undo is added on undo stack.
        /// </summary>
        Normal,

        /// <summary>
        /// Execution of an action is done in normal mode, but without prompting the user.
        /// </summary>
        NoPrompt,

        /// <summary>
        /// Execution of an action is ignored, so no event is sent and no undo is added on stack.
        /// </summary>
        Ignore,

        /// <summary>
        /// Execution of an action is done in normal mode, but undo is added invisible on undo stack.
        /// Invisible undos are executed (undone), but removed from stack and discarded silently.
        /// </summary>
        Invisible
    }
}
