/*
 * Captures console output in a log. Attach swaps Console.Out for a LogWriter and keeps the
 * previous writer in static fields. The LogWriter buffers characters and logs each finished line
 * at Info level. Detach flushes any unfinished line and puts the saved writer back.
 */
using System;
using System.IO;
using System.Text;
using log4net;

namespace DentalScannerWrapper
{
    /// <summary>
    /// Sends what is written to the console into a log, line by line, between Attach and Detach
    /// (the filter library writes its messages to the console).
    /// </summary>
    public static class ConsoleRedirector
    {
        private static TextWriter _original;
        private static LogWriter _writer;

        public static void Attach(ILog log)
        {
            // Detaching first means a second Attach saves the real console writer as the original,
            // not the previous LogWriter.
            Detach();
            _original = Console.Out;
            _writer = new LogWriter(log);
            Console.SetOut(_writer);
        }

        public static void Detach()
        {
            if (_writer == null)
            {
                return;
            }
            // Flushing before restoring logs a last line that had no newline, so it is not lost.
            _writer.Flush();
            Console.SetOut(_original);
            _writer = null;
            _original = null;
        }

        private class LogWriter : TextWriter
        {
            private readonly ILog _log;
            private readonly StringBuilder _line = new StringBuilder();

            public LogWriter(ILog log)
            {
                _log = log;
            }

            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }

            /// <summary>
            /// The base TextWriter methods for strings and arrays end up here one character at a
            /// time. A '\n' ends the line and each '\r' is dropped, so "ok\r\n" logs "ok" once.
            /// </summary>
            public override void Write(char value)
            {
                lock (_line)
                {
                    if (value == '\n')
                    {
                        WriteLine();
                    }
                    else if (value != '\r')
                    {
                        _line.Append(value);
                    }
                }
            }

            /// <summary>
            /// Logs even an empty buffer, so a blank console line becomes an empty log entry. The
            /// lock is re-entrant, so the call from Write inside its own lock does not block.
            /// </summary>
            public override void WriteLine()
            {
                lock (_line)
                {
                    _log.Info(_line.ToString());
                    _line.Clear();
                }
            }

            /// <summary>
            /// Unlike WriteLine, an empty buffer here produces no entry.
            /// </summary>
            public override void Flush()
            {
                lock (_line)
                {
                    if (_line.Length > 0)
                    {
                        WriteLine();
                    }
                }
            }
        }
    }
}
