// Stand-in for Gurock SmartInspect (the commercial logging library is not served here).
// Only the members the API calls exist. Entries are really written: as text lines to the file
// named by the "file(filename=...)" part of Connections, or to System.Diagnostics.Trace when no
// file is configured. The "tcp(...)" viewer connection is accepted and ignored.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Gurock.SmartInspect
{
    public enum Level
    {
        Debug,
        Verbose,
        Message,
        Warning,
        Error,
        Fatal
    }

    public static class SiAuto
    {
        public static readonly SmartInspect Si = new SmartInspect("Auto");

        public static readonly Session Main = Si.AddSession("Main", true);
    }

    public class SmartInspect
    {
        private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        private readonly object _writeLock = new object();
        private string _connections;
        private string _fileName;

        public SmartInspect(string appName)
        {
            AppName = appName;
        }

        public string AppName { get; set; }

        public bool Enabled { get; set; }

        public string Connections
        {
            get { return _connections; }
            set
            {
                _connections = value;
                var match = Regex.Match(value ?? string.Empty, @"file\(\s*filename\s*=\s*([^,)]+)");
                _fileName = match.Success ? match.Groups[1].Value.Trim() : null;
            }
        }

        public Session AddSession(string sessionName)
        {
            return AddSession(sessionName, false);
        }

        public Session AddSession(string sessionName, bool store)
        {
            var session = new Session(this, sessionName);
            if (store)
            {
                lock (_sessions)
                {
                    _sessions[sessionName] = session;
                }
            }
            return session;
        }

        /// <summary>Returns the stored session; a name never added gets a new stored session.</summary>
        public Session GetSession(string sessionName)
        {
            lock (_sessions)
            {
                Session session;
                return _sessions.TryGetValue(sessionName, out session) ? session : AddSession(sessionName, true);
            }
        }

        internal void Write(Session session, Level level, string text)
        {
            if (!Enabled || !session.Active)
            {
                return;
            }

            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1,-7} [{2}/{3}] {4}", DateTime.Now, level, AppName, session.Name, text);
            lock (_writeLock)
            {
                if (_fileName == null)
                {
                    Trace.WriteLine(line);
                    return;
                }

                try
                {
                    File.AppendAllText(_fileName, line + Environment.NewLine);
                }
                catch (IOException)
                {
                    // logging never makes the caller fail
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }

    public class Session
    {
        private readonly SmartInspect _parent;

        internal Session(SmartInspect parent, string name)
        {
            _parent = parent;
            Name = name;
            Active = true;
        }

        public string Name { get; private set; }

        public bool Active { get; set; }

        public Color Color { get; set; }

        public void LogMessage(string title, params object[] args)
        {
            _parent.Write(this, Level.Message, args == null || args.Length == 0 ? title : string.Format(title, args));
        }

        public void LogDebug(string title)
        {
            _parent.Write(this, Level.Debug, title);
        }

        public void LogError(string title)
        {
            _parent.Write(this, Level.Error, title);
        }

        public void LogFatal(string title)
        {
            _parent.Write(this, Level.Fatal, title);
        }

        public void LogException(Exception e)
        {
            _parent.Write(this, Level.Error, e == null ? "null exception" : e.ToString());
        }

        public void LogArray(string title, IEnumerable array)
        {
            LogArray(Level.Message, title, array);
        }

        public void LogArray(Level level, string title, IEnumerable array)
        {
            var items = array == null ? "null" : string.Join(", ", array.Cast<object>());
            _parent.Write(this, level, title + ": [" + items + "]");
        }

        public void LogObject(Level level, string title, object instance)
        {
            var text = instance == null
                ? "null"
                : string.Join(", ", instance.GetType().GetProperties()
                    .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                    .Select(p => p.Name + "=" + SafeValue(p, instance)));
            _parent.Write(this, level, title + " {" + text + "}");
        }

        public void EnterMethod(string methodName)
        {
            _parent.Write(this, Level.Debug, "Enter " + methodName);
        }

        public void EnterMethod(object instance, string methodName)
        {
            EnterMethod((instance == null ? string.Empty : instance.GetType().Name + ".") + methodName);
        }

        public void LeaveMethod(string methodName)
        {
            _parent.Write(this, Level.Debug, "Leave " + methodName);
        }

        public void LeaveMethod(object instance, string methodName)
        {
            LeaveMethod((instance == null ? string.Empty : instance.GetType().Name + ".") + methodName);
        }

        private static object SafeValue(System.Reflection.PropertyInfo property, object instance)
        {
            try
            {
                return property.GetValue(instance, null);
            }
            catch (Exception e)
            {
                return "<" + e.GetType().Name + ">";
            }
        }
    }
}
