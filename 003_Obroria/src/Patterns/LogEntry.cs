namespace Obroria.Patterns
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents an entry in the <see cref="CommandProcessor.Logfile"/>.
    /// </summary>
    [DataContract(Name = "Entry")]
    public class LogEntry
    {
        #region Init

        /// <summary>
        /// Initializes the <see cref="DateTime"/> of the new <see cref="LogEntry"/> to DateTime.Now.
        /// </summary>
        protected LogEntry()
        {
            // The entry is stamped with local time when it is created. Deserialization restores
            // the stored value through the DataMember.
            DateTime = DateTime.Now;
        }

        /// <summary>
        /// Instantiates a new <see cref="LogEntry"/> with the specified text.
        /// </summary>
        /// <param name="text">The text of the new <see cref="LogEntry"/>.</param>
        public LogEntry(string text)
            : this()
        {
            // An entry built from text has a null Command.
            Text = text;
        }

        /// <summary>
        /// Instantiates a new <see cref="LogEntry"/> with the specified command.
        /// </summary>
        /// <param name="command">The command of the new <see cref="LogEntry"/>.</param>
        public LogEntry(Command command)
            : this()
        {
            // An entry built from a command has a null Text. The command is serialized with the
            // entry, so it must be a data contract type.
            Command = command;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Specifies the date and time of the entry.
        /// </summary>
        [DataMember(Order = 0)]
        public System.DateTime DateTime { get; private set; }

        /// <summary> The text of the entry. </summary>
        [DataMember(Order = 1)]
        public string Text { get; private set; }

        /// <summary> The command that was done. </summary>
        [DataMember(Order = 2)]
        public Command Command { get; private set; }
        #endregion
    }
}
