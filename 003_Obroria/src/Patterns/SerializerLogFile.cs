using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Obroria.Diagnostics;

namespace Obroria.Patterns
{
    public class SerializerLogFile : LogFileBase
    {
        private XmlTextWriter _logWriter;
        private DataContractSerializer _logSerializer;
        private bool _disposed;
        private long _previousStartPosition;

        public SerializerLogFile(string path, LogFileMode mode = LogFileMode.Override)
            : base(path, mode)
        {
        }

        public SerializerLogFile(string path, int maxIndex)
            : base(path, maxIndex)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing && _logWriter != null)
            {
                this.Close();
            }
            _disposed = true;
        }

        internal IEnumerable<Type> KnownCommands { get; set; }

        private DataContractSerializer LogSerializer
        {
            get
            {
                // The serializer is cached and rebuilt only when none exists yet, or KnownCommands
                // has changed since it was built.
                if (_logSerializer == null
                    || (KnownCommands != null && !KnownCommands.SequenceEqual(_logSerializer.KnownTypes)))
                {
                    _logSerializer = new DataContractSerializer(typeof(LogEntry), KnownCommands);
                }
                return _logSerializer;
            }
        }

        #region Writing

        public void WriteLine(Command command)
        {
            lock (LogFileLock)
            {
                if (command == null)
                    throw new ArgumentNullException("command");

                // Remember where this record begins so RemoveLine can rewind to it; only the most
                // recent record can be taken back.
                _previousStartPosition = _logWriter.BaseStream.Position;
                Write(command.DebugMessage, new LogEntry(command));
            }
        }

        public void RemoveLine()
        {
            lock (LogFileLock)
            {
                // Rewinding lets the next write overwrite the old record; any bytes left past it
                // are blanked in Close.
                _logWriter.BaseStream.Position = _previousStartPosition;
            }
        }

        public void RegisterCommand(Command command)
        {
            // KnownCommands must be set before this is called.
            var currentCommands = KnownCommands.ToList();
            var type = command.GetType();
            if (!currentCommands.Contains(type))
                currentCommands.Add(type);
            KnownCommands = currentCommands;
        }

        protected override object GetLogObject(string message)
        {
            // Each message line gets eight spaces of indent and the closing tag four, so "a\nb"
            // becomes "\r\n        a\r\n        b\r\n    ".
            message = "\n" + message.Replace("\r\n", "\n");
            message = message.Replace("\n", "\r\n        ");
            message += "\r\n    ";
            return new LogEntry(message);
        }

        protected override void WriteCore(object @object)
        {
            if (@object == null)
                throw new ArgumentNullException("object");

            LogSerializer.WriteObject(_logWriter, @object);
            // Flushing pushes the record into the stream, so BaseStream.Position marks its end
            // when the next record's start is saved.
            _logWriter.Flush();
        }

        public override void ChangeLogFileName(string newFileName)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Opening and Closing

        protected override void CreateCore(LogFileMode mode)
        {
            _logWriter = new LogfileXmlTextWriter(FileName);
            if (_logWriter == null)
                throw new InvalidOperationException("Creating log file failed.");

            // Every record is written inside this root element.
            _logWriter.WriteStartElement("Log");
        }

        private void Close()
        {
            if (_logWriter == null)
                return;

            // if the write position lies before the end of the file (e.g. after a removed line),
            // overwrite the remaining content with whitespace
            if (_logWriter.BaseStream.Position < (_logWriter.BaseStream.Length - 1))
            {
                for (var i = _logWriter.BaseStream.Position; i < _logWriter.BaseStream.Length; i++)
                    _logWriter.WriteWhitespace(" ");
            }

            _logWriter.Close();
            _logWriter = null;
        }

        #endregion

    }
}
