using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;
using System.ComponentModel;

using Obroria.ComponentModel;

namespace Obroria.Patterns
{
    /// <summary>
    /// Executes commands and keeps track of their undo and redo history.
    /// </summary>
    public class CommandProcessor
    {
        private EventHandler _historyChanged;
        private EventHandler<CommandProgressChangedEventArgs> _commandProgressChanged;
        private EventHandler<CommandStartedEventArgs> _commandInitialized;
        private EventHandler<CommandCompletedEventArgs> _commandCompleted;
        private EventHandler<CommandThreadEventArgs> _newCommandThreadOpened;
        private EventHandler<CommandThreadEventArgs> _commandThreadClosing;
        private EventHandler<EventArgs> _longOperationStarted;
        private EventHandler<EventArgs> _longOperationCompleted;
        private EventHandler _updateUI;
        private CommandHistory _commandHistory;
        private Dictionary<Type, Command> _registeredCommands = new Dictionary<Type, Command>();
        private Dictionary<Command, Worker> _runningWorkers = new Dictionary<Command, Worker>();
        private NoPromptMacro _noPromptMacro;
        private object _cancelLock = new object();
        private SerializerLogFile _logFile;
        private Command _previousCommand;
        private Command _commandProcessorCommandCompletedCommand;

        public CommandProcessor(int processorType = 0) : this(1000, processorType)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandProcessor"/> class.
        /// </summary>
        /// <remarks>
        /// <para>
        /// <paramref name="capacity"/> is the upper limit of Undo or Redo steps that
        /// can be done. The capacity defaults to 1000. The maximum number of commands
        /// that can be kept in memory would then be 1000 with 1000 being available in
        /// the Undo state and 1000 being available in the Redo state. If the CommandProcessor
        /// state committed twice for instance, 1998 Undo steps and 2 Redo steps are available.
        /// This example also goes to show that the CommandProcessor does only keep track
        /// of commands in the Undo direction. It doesn't keep track of different Undo /
        /// Redo branches; when the CommandProcessor state is committed after an Undo, the Undo
        /// (3rd) state is dropped and the 4th state becomes the new 2nd state.
        /// If the CommandProcessor state is committed so many times that an Undo step has to be
        /// removed to stay under capacity, the Undo state is gone forever.
        /// </para>
        /// </remarks>
        /// <param name="capacity">The initial history buffer capacity.</param>
        public CommandProcessor(int capacity, int processorType = 0)
        {
            ProcessorType = processorType;

            // Every Normal command enters the history as a pair: first the NoPromptMacro collected
            // before it, then the command itself. That is why 2 * capacity slots hold capacity
            // undo steps. With the default of 1000 the history gets 2000 slots and Capacity
            // reports 1000.
            _commandHistory = new CommandHistory(2 * capacity); // double capacity to hold unto commands
            _commandHistory.HistoryChanged += (delegate { OnHistoryChanged(); });

            _noPromptMacro = new NoPromptMacro();

            RegisterDefaultCommands();

        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="CommandProcessor"/> is reclaimed by garbage collection.
        /// </summary>
        ~CommandProcessor()
        {
            // Cleanup happens only when disposing, so the finalizer leaves the log file alone.
            Dispose(false);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting
        /// unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="CommandProcessor"/> is reclaimed by garbage collection.
        /// </summary>
        /// <param name="disposing">
        /// True if the call is not from the finalizer, otherwise false.
        /// </param>
        /// <remarks>
        /// <para>
        /// If disposing is true, it disposes the log file if one is set.
        /// </para>
        /// </remarks>
        private void Dispose(bool disposing)
        {
            if (disposing && LogFile != null)
            {
                LogFile.Dispose();
            }
        }

        /// <summary>
        /// Fires after the HistoryChanged and every Undo step and every Redo step.
        /// </summary>
        public event EventHandler HistoryChanged
        {
            add { _historyChanged = (EventHandler)Delegate.Combine(_historyChanged, value); }
            remove { _historyChanged = (EventHandler)Delegate.Remove(_historyChanged, value); }
        }

        /// <summary>
        /// Fires if a command reports progress. Holds the completion percentage of the executed command.
        /// </summary>
        public event EventHandler<CommandProgressChangedEventArgs> CommandProgressChanged
        {
            add { _commandProgressChanged = (EventHandler<CommandProgressChangedEventArgs>)Delegate.Combine(_commandProgressChanged, value); }
            remove { _commandProgressChanged = (EventHandler<CommandProgressChangedEventArgs>)Delegate.Remove(_commandProgressChanged, value); }
        }

        /// <summary>
        /// Fires at the start of every execution of a command.
        /// </summary>
        public event EventHandler<CommandStartedEventArgs> CommandInitialized
        {
            add { _commandInitialized = (EventHandler<CommandStartedEventArgs>)Delegate.Combine(_commandInitialized, value); }
            remove { _commandInitialized = (EventHandler<CommandStartedEventArgs>)Delegate.Remove(_commandInitialized, value); }
        }

        /// <summary>
        /// Fires at the end of every execution of a command
        /// </summary>
        public event EventHandler<CommandCompletedEventArgs> CommandCompleted
        {
            add { _commandCompleted = (EventHandler<CommandCompletedEventArgs>)Delegate.Combine(_commandCompleted, value); }
            remove { _commandCompleted = (EventHandler<CommandCompletedEventArgs>)Delegate.Remove(_commandCompleted, value); }
        }

        /// <summary>
        /// Fires when a new thread is opened to execute a command
        /// </summary>
        public event EventHandler<CommandThreadEventArgs> NewCommandThreadOpened
        {
            add { _newCommandThreadOpened = (EventHandler<CommandThreadEventArgs>)Delegate.Combine(_newCommandThreadOpened, value); }
            remove { _newCommandThreadOpened = (EventHandler<CommandThreadEventArgs>)Delegate.Remove(_newCommandThreadOpened, value); }
        }

        /// <summary>
        /// Fires when a new thread is about to end
        /// </summary>
        public event EventHandler<CommandThreadEventArgs> CommandThreadClosing
        {
            add { _commandThreadClosing = (EventHandler<CommandThreadEventArgs>)Delegate.Combine(_commandThreadClosing, value); }
            remove { _commandThreadClosing = (EventHandler<CommandThreadEventArgs>)Delegate.Remove(_commandThreadClosing, value); }
        }

        /// <summary>
        /// Fires when a command that is flagged long operation is about to run
        /// </summary>
        public event EventHandler<EventArgs> LongOperationStarted
        {
            add { _longOperationStarted = (EventHandler<EventArgs>)Delegate.Combine(_longOperationStarted, value); }
            remove { _longOperationStarted = (EventHandler<EventArgs>)Delegate.Remove(_longOperationStarted, value); }
        }

        /// <summary>
        /// Fires when a command that is flagged long operation has completed
        /// </summary>
        public event EventHandler<EventArgs> LongOperationCompleted
        {
            add { _longOperationCompleted = (EventHandler<EventArgs>)Delegate.Combine(_longOperationCompleted, value); }
            remove { _longOperationCompleted = (EventHandler<EventArgs>)Delegate.Remove(_longOperationCompleted, value); }
        }

        /// <summary>
        /// Fires when the user interface should be updated after a command has run
        /// </summary>
        public event EventHandler UpdateUI
        {
            add { _updateUI = (EventHandler)Delegate.Combine(_updateUI, value); }
            remove { _updateUI = (EventHandler)Delegate.Remove(_updateUI, value); }
        }

        /// <summary>
        /// Gets the processor type passed to the constructor.
        /// </summary>
        public int ProcessorType { get; private set; }
        /// <summary>
        /// This returns a copy, so callers cannot change the registry through it.
        /// </summary>
        public IEnumerable<Command> DefaultCommands { get { return _registeredCommands.Values.ToList(); } }

        /// <summary>
        /// Gets the maximum number of undo- and redo-able commands.
        /// </summary>
        public int Capacity
        {
            get { return _commandHistory.Capacity / 2; }
        }

        /// <summary>
        /// Gets the number of commands that can be undone.
        /// </summary>
        public virtual int DoneCount
        {
            // Halving drops the unpaired leading macro. Example: M1 C1 M2 C2 gives 4 / 2 = 2, and
            // after one Undo, M1 C1 M2 gives 3 / 2 = 1.
            get { return _commandHistory.DoneCount / 2; }
        }

        /// <summary>
        /// Gets the number of commands that can be redone.
        /// </summary>
        public virtual int UndoneCount
        {
            // The undone side holds a lone command or a macro with its command, so rounding up
            // counts a lone command as a full step. Example: one Undo leaves C2, giving (1 + 1) /
            // 2 = 1; a second leaves C2 M2 C1, giving (3 + 1) / 2 = 2.
            get { return (_commandHistory.UndoneCount + 1) / 2; }
        }

        /// <summary>
        /// Gets a value indicating whether the last executed command can be repeated.
        /// </summary>
        public bool IsRepeatable
        {
            get
            {
                // Repeat is offered only when something is done and nothing is undone.
                if (DoneCount == 0 || UndoneCount > 0)
                {
                    return false;
                }
                var lastCommand = _commandHistory.PeekDone();
                // A NoPromptMacro on top stands for the Normal command below it, as in
                // UndoCommandName.
                if (lastCommand is NoPromptMacro)
                {
                    lastCommand = _commandHistory.PeekPreviousDone();
                }
                return lastCommand.IsRepeatable;
            }
        }

        public string UndoCommandName
        {
            get
            {
                if (DoneCount == 0)
                {
                    return null;
                }
                var lastCommand = _commandHistory.PeekDone();
                // After an Undo the top entry is the macro paired with the undone command, so the
                // name comes from the Normal command below it. Macros have an empty name.
                if (lastCommand is NoPromptMacro)
                {
                    lastCommand = _commandHistory.PeekPreviousDone();
                }
                return lastCommand.Name;
            }
        }

        /// <summary>
        /// Gets the names of the commands that can be undone.
        /// </summary>
        public ICollection<string> UndoCommandNames
        {
            get
            {
                var commandData = new List<string>();
                var enu = _commandHistory.GetDoneEnumerator();
                while (enu.MoveNext())
                {
                    var command = (Command)enu.Current;
                    // NoPromptMacro instances have an empty name, so this check leaves them out of
                    // the list.
                    if (command.Name != string.Empty)
                    {
                        commandData.Add(command.Name);
                    }
                }
                return commandData;
            }
        }

        public string RedoCommandName
        {
            get
            {
                if (UndoneCount == 0)
                {
                    return null;
                }
                var lastCommand = _commandHistory.PeekUndone();
                return lastCommand.Name;
            }
        }

        /// <summary>
        /// Gets the names of the commands that can be redone.
        /// </summary>
        public ICollection<string> RedoCommandNames
        {
            get
            {
                var commandData = new List<string>();
                var enu = _commandHistory.GetUndoneEnumerator();
                while (enu.MoveNext())
                {
                    var command = (Command)enu.Current;
                    if (command.Name != string.Empty)
                    {
                        commandData.Add(command.Name);
                    }
                }
                return commandData;
            }
        }

        /// <summary>
        /// Gets and sets the log file to be used for command serialization.
        /// </summary>
        public SerializerLogFile LogFile
        {
            get { return _logFile; }
            set
            {
                if (_logFile != value)
                {
                    _logFile = value;
                    // Known types are seeded only when the log file has none. Commands registered
                    // later reach it through RegisterCommandCore.
                    if (_logFile != null && _logFile.KnownCommands == null)
                    {
                        _logFile.KnownCommands = new List<Type>(_registeredCommands.Keys);
                    }
                }
            }
        }


        /// <summary>
        /// Registers the specified command.
        /// </summary>
        /// <param name="command">The command to register.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="command"/> is <see langword="null"/>.
        /// </exception>
        public void RegisterCommand(Command command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            RegisterCommandCore(command);
        }

        /// <summary>
        /// Registers a collection of commands.
        /// </summary>
        /// <param name="registeredCommands">The commands to be registered</param>
        public void RegisterCommands(IEnumerable<Command> registeredCommands)
        {
            foreach (var command in registeredCommands)
            {
                RegisterCommandCore(command);
            }
        }

        private void RegisterDefaultCommands()
        {
            RegisterCommandCore(new MacroCommand());
            RegisterCommandCore(new NoPromptMacro());
            RegisterCommandCore(new UndoCommand(this, ProcessorType));
            RegisterCommandCore(new RedoCommand(this, ProcessorType));
            RegisterCommandCore(new RepeatCommand(this, ProcessorType));
        }

        private void RegisterCommandCore(Command command)
        {
            // The first registration of a type stays the template. Later ones of the same type are
            // ignored here but are still passed to the log file.
            if (!_registeredCommands.ContainsKey(command.GetType()))
            {
                _registeredCommands[command.GetType()] = command;
            }

            if (LogFile != null)
            {
                LogFile.RegisterCommand(command);
            }
        }

        /// <summary>
        /// Creates the specified command.
        /// </summary>
        /// <typeparam name="T">The concrete type of command to be created.</typeparam>
        /// <returns>The created command.</returns>
        public T CreateCommand<T>() where T : Command, new()
        {
            var command = new T();
            // T must have been registered, or the dictionary lookup throws KeyNotFoundException.
            // The new instance takes its dependencies from that registered template.
            command.SetDependencies(_registeredCommands[typeof(T)]);
            return command;
        }

        /// <summary>
        /// Does the specified command.
        /// </summary>
        /// <param name="command">The command to be done.</param>
        /// <returns>The result of the call to <see cref="Command.Do"/>.</returns>
        /// <remarks>
        /// Exceptions thrown while executing the command are rethrown.
        /// </remarks>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="command"/> is <see langword="null"/>.
        /// </exception>
        public bool Do(Command command, bool ignoreUndoBehavior = false)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            var result = false;
            CommandCompletedEventArgs completedArgs = null;
            var commandThrewException = false; // command threw exception during OnCommandInitialized

            try
            {
                if (command.ReportsProgress)
                {
                    command.ProgressChanged += SyncCommandProgressChanged;
                }

                if (command.IsLongOperation)
                {
                    OnLongOperationStarted();
                }

                var isUpdateCommand = false;
                // An update is a command flagged IsUpdateCommand that follows a command of the
                // same type, whether that one ran through Do or DoAsync. It replaces the last log
                // line and is not added to the history.
                if (command.IsUpdateCommand && (_previousCommand != null) && (_previousCommand.GetType() == command.GetType()))
                    isUpdateCommand = true;

                // This is set before the command runs, so a command that throws still counts as
                // previous for the next update check.
                var previousCommand = _previousCommand;
                _previousCommand = command;

                // The log entry is written before Initialize and Do, so a command that fails is
                // still logged.
                if (LogFile != null)
                {
                    if (isUpdateCommand)
                        UpdateLogEntry(command);
                    else
                        CreateLogEntry(command);
                }

                command.Initialize(ignoreUndoBehavior);
                // A throw from a CommandInitialized handler leaves completedArgs null, and the
                // finally then raises CommandCompleted with null arguments.
                try
                {
                    OnCommandInitialized(this, new CommandStartedEventArgs(command));
                }
                catch (Exception)
                {
                    commandThrewException = true;
                    throw;
                }

                result = !isUpdateCommand ? command.Do() : command.Update(previousCommand);

                if (command.ReportsProgress)
                {
                    command.ProgressChanged -= SyncCommandProgressChanged;
                }
                if (result && !isUpdateCommand)
                {
                    UpdateHistory(command);
                }

                completedArgs = new CommandCompletedEventArgs(command);
            }
            catch (Exception exc)
            {
                if (!commandThrewException)
                {
                    completedArgs = new CommandCompletedEventArgs(command, null, exc);
                }
                throw;
            }
            finally
            {
                if (command.IsLongOperation)
                {
                    OnLongOperationCompleted();
                }
                // CommandCompleted fires on success and on failure. UpdateUI below fires only when
                // no exception escaped.
                OnCommandCompleted(completedArgs);
            }
            OnUpdateUI();

            return result;
        }

        /// <summary>
        /// Replays the specified command. It differs from Do only in that it does not change the command processor history.
        /// </summary>
        /// <param name="command">The command to be replayed</param>
        /// <returns>The result of the call to <see cref="Command.Replay"/>.</returns>
        /// <remarks>
        /// Exceptions thrown while executing the command are rethrown.
        /// </remarks>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="command"/> is <see langword="null"/>.
        /// </exception>
        public bool Replay(Command command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            // The entry is logged before anything else runs, so a failed replay is still recorded.
            if (LogFile != null)
            {
                CreateLogEntry(command);
            }

            var result = false;
            CommandCompletedEventArgs completedArgs = null;
            var commandThrewException = false;   // command threw exception in OnCommandInitialized

            try
            {
                // Deserialized commands get their dependencies from the registered template, and a
                // macro's children from their own. An unregistered type throws KeyNotFoundException.
                SetDependencies(command);

                if (command.ReportsProgress)
                {
                    command.ProgressChanged += SyncCommandProgressChanged;
                }

                command.Initialize(false);
                // if OnCommandInitialized throws an exception,
                // we must not create an additional CommandCompletedEventArgs instance
                try
                {
                    OnCommandInitialized(this, new CommandStartedEventArgs(command));
                }
                catch (Exception)
                {
                    commandThrewException = true;
                    throw;
                }
                result = command.Replay();

                if (command.ReportsProgress)
                {
                    command.ProgressChanged -= SyncCommandProgressChanged;
                }
                // A successful replay goes into the history according to its UndoBehavior, as in
                // Do.
                if (result)
                {
                    UpdateHistory(command);
                }

                completedArgs = new CommandCompletedEventArgs(command);
            }
            catch (Exception exc)
            {
                if (!commandThrewException)
                {
                    completedArgs = new CommandCompletedEventArgs(command, null, exc);
                }
                throw;
            }
            finally
            {
                OnCommandCompleted(completedArgs);
            }
            OnUpdateUI();

            return result;
        }

        /// <summary>
        /// Sets a macro's children first, so the macro can take the lowest of their undo behaviors.
        /// </summary>
        private void SetDependencies(Command command)
        {
            var macro = command as MacroCommand;
            if (macro != null)
            {
                foreach (var child in macro)
                {
                    SetDependencies(child);
                }
            }
            command.SetDependencies(_registeredCommands[command.GetType()]);
        }

        /// <summary>
        /// Does the specified command asynchronously.
        /// </summary>
        /// <param name="command">The command to be done.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="command"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// <see cref="Command.IsUpdateCommand"/> is <see langword="true"/> for <paramref name="command"/>.
        /// </exception>
        public void DoAsync(Command command, bool ignoreUndoBehavior = false)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            // Update commands are rejected here; the update path exists only in Do.
            if (command.IsUpdateCommand)
            {
                throw new InvalidOperationException();
            }
            _previousCommand = command;


            if (LogFile != null)
            {
                CreateLogEntry(command);
            }

            command.Initialize(ignoreUndoBehavior);
            OnCommandInitialized(this, new CommandStartedEventArgs(command));

            var worker = CreateAsyncCommandWorker();
            worker.WorkerReportsProgress = command.ReportsProgress;
            worker.WorkerSupportsCancellation = true;

            worker.DoWork += CommandDoWork;
            worker.ProgressChanged += AsyncCommandProgressChanged;
            worker.RunWorkerCompleted += CommandWorkCompleted;

            // The entry is keyed by command so Cancel can find the worker. CommandWorkCompleted
            // removes it.
            _runningWorkers[command] = worker;

            var commandArgs = new CommandEventArgs(command, ignoreUndoBehavior);
            worker.RunWorkerAsync(commandArgs);
            // The history is updated right after the worker starts, not when it finishes, so the
            // command can be undone while it is still running. CommandWorkCompleted does not touch
            // the history. With ignoreUndoBehavior set to true the command never enters the
            // history.
            if (!ignoreUndoBehavior)
            {
                UpdateHistory(command);
            }
        }

        private void CommandDoWork(object sender, DoWorkEventArgs e)
        {
            var commandArgs = (CommandEventArgs)e.Argument;
            e.Result = commandArgs;
            var command = commandArgs.Command;
            var worker = (Worker)sender;
            // The completion handler reads the command back from Tag.
            worker.Tag = command;
            EventHandler progressChanged = delegate { worker.ReportProgress((int)(command.ProgressPercentage * 100), command); };
            try
            {
                // This runs on the worker thread, so the thread events are raised there.
                // CommandThreadClosing fires in the finally even when Do throws.
                OnNewCommandThreadOpened(Thread.CurrentThread, command);
                if (command.ReportsProgress)
                {
                    // ProgressPercentage is a fraction. It is scaled here to a whole percent for
                    // the worker and divided back in AsyncCommandProgressChanged. Example: 0.456
                    // becomes 45 and arrives as 0.45. The handler is removed when the work ends,
                    // so a later run of the command does not report to this finished worker.
                    command.ProgressChanged += progressChanged;
                }
                command.Do();
            }
            finally
            {
                command.ProgressChanged -= progressChanged;
                OnCommandThreadClosing(Thread.CurrentThread, command);
            }
        }

        private void SyncCommandProgressChanged(object sender, EventArgs e)
        {
            var command = (Command)sender;
            EventsHelper.Raise(_commandProgressChanged, this, new CommandProgressChangedEventArgs(command, command.ProgressPercentage));
        }

        private void AsyncCommandProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            OnCommandProgressChanged(new CommandProgressChangedEventArgs(((Command)e.UserState), e.ProgressPercentage / 100.0));
        }

        private void CommandWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // This shares the lock with Cancel, so a worker cannot be removed while Cancel is
            // looking it up.
            lock (_cancelLock)
            {
                var command = (Command)((Worker)sender).Tag;
                _runningWorkers.Remove(command);
                var args = new CommandCompletedEventArgs(command, Thread.CurrentThread, e.Error);
                OnCommandCompleted(args);

                // Handlers can set CancelErrorHandling to keep the error from being rethrown.
                if (!args.CancelErrorHandling && (args.Error != null))
                {
                    var exc = args.Error;
                    // Rethrowing the same object replaces its stack trace, so the full text of the
                    // exception and its inner chain is saved in Data first.
                    args.Error.Data["InnerException"] = exc + GetInnerExceptionText(exc);

                    throw exc;
                }
            }

            // This is reached only when no error is rethrown.
            OnUpdateUI();
        }

        /// <summary>
        /// Recursively descends <paramref name="innerException"/>s and returns their text in a single string.
        /// </summary>
        /// <param name="innerException">The exception for which the text should be read.</param>
        /// <returns>The text of the exception stack, starting with the specified exception.</returns>
        private string GetInnerExceptionText(Exception innerException)
        {
            var text = "";
            if (innerException == null)
            {
                return text;
            }
            // Example: A with inner B, which has inner C, gives "\nInner exception: A", then the
            // same for B and then C.
            text += string.Format("\nInner exception: {0}", innerException);
            if (innerException.InnerException != null)
            {
                text += GetInnerExceptionText(innerException.InnerException);
            }
            return text;
        }

        /// <summary>
        /// Rolls data back to the previous state.
        /// </summary>
        public virtual void Undo()
        {
            var command = CreateCommand<UndoCommand>();
            Do(command);
            // Do has already raised CommandCompleted and UpdateUI for this UndoCommand, so both
            // fire again here.
            OnCommandCompleted(new CommandCompletedEventArgs(command));
            OnUpdateUI();
        }

        /// <summary>
        /// Executes multiple undo steps.
        /// </summary>
        /// <param name="steps">The number of steps to undo. The method throws
        /// an ArgumentException if steps is negative; if steps is 0, it does nothing.</param>
        /// <remarks>
        /// <para>
        /// If you request more undo steps than are available, the
        /// CommandProcessor silently stops when it has undone the last operation in the history.
        /// </para>
        /// </remarks>
        /// <exception cref="ArgumentException">The steps parameter was negative. </exception>
        public virtual void Undo(int steps)
        {
            if (steps < 0)
            {
                throw new ArgumentException("steps");
            }

            // A step with nothing left to undo returns early in UndoCore, so extra steps do
            // nothing.
            for (var i = 0; i < steps; i++)
            {
                Do(CreateCommand<UndoCommand>());
                // The second event carries the history command set by UndoCore, not the
                // UndoCommand.
                OnCommandCompleted(new CommandCompletedEventArgs(_commandProcessorCommandCompletedCommand));
            }
            OnUpdateUI();
        }

        /// <summary>
        /// Restores the next undone state.
        /// </summary>
        public virtual void Redo()
        {
            Do(CreateCommand<RedoCommand>());
            OnCommandCompleted(new CommandCompletedEventArgs(_commandProcessorCommandCompletedCommand));
            OnUpdateUI();
        }

        /// <summary>
        /// Executes multiple redo steps.
        /// </summary>
        /// <remarks>
        /// If you request more redo steps than are available, the
        /// CommandProcessor silently stops when nothing is left to redo.
        /// If you specify 0 (zero), this method does nothing.
        /// </remarks>
        /// <exception cref="ArgumentException">The steps parameter was negative. </exception>
        public virtual void Redo(int steps)
        {
            if (steps < 0)
            {
                throw new ArgumentException("steps");
            }

            for (var i = 0; i < steps; i++)
            {
                Do(CreateCommand<RedoCommand>());
                OnCommandCompleted(new CommandCompletedEventArgs(_commandProcessorCommandCompletedCommand));
            }
            OnUpdateUI();
        }

        /// <summary>
        /// Does <see cref="Do"/> for the last executed command again.
        /// </summary>
        public virtual void Repeat()
        {
            Do(CreateCommand<RepeatCommand>());
            OnCommandCompleted(new CommandCompletedEventArgs(_commandProcessorCommandCompletedCommand));
            OnUpdateUI();
        }

        /// <summary>
        /// Cancels the specified command. Only effective on asynchronously executed commands.
        /// </summary>
        /// <param name="command">The command to cancel.</param>
        public virtual void Cancel(Command command)
        {
            OnLongOperationStarted();

            if (LogFile != null)
            {
                // The cancel line is written before cancelling, as plain text holding the command
                // name.
                CreateLogEntry(command, true);
            }

            Worker worker;
            lock (_cancelLock)
            {
                command.Cancel();
                // Only commands started by DoAsync and not yet completed are in the table. Any
                // other command has no worker to cancel.
                if (_runningWorkers.TryGetValue(command, out worker))
                    worker.Cancel();
            }
            OnLongOperationCompleted();
        }

        public virtual void ReplayLogfile(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

            // Replay writes every command to a log file that is set, so the commands being
            // replayed would be written out again.
            if (LogFile != null)
            {
                throw new InvalidOperationException("Current LogFile must be null.");
            }

            // The replayed commands rebuild the history from empty.
            _commandHistory.Clear();
            _noPromptMacro = new NoPromptMacro();

            using (var fs = File.Open(fileName, FileMode.Open))
            {
                using (var reader = new LogfileXmlReader(fs))
                {
                    reader.ReadStartElement("Log");
                    // Only registered command types can be deserialized.
                    var formatter = new DataContractSerializer(typeof(LogEntry), _registeredCommands.Keys);
                    while (!reader.EOF)
                    {
                        while (reader.NodeType == XmlNodeType.Whitespace)
                        {
                            reader.Read();
                        }
                        if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            // This consumes the closing Log element; the EOF check below then ends
                            // the loop.
                            reader.ReadEndElement();
                        }
                        if (reader.EOF)
                        {
                            break;
                        }

                        var logEntry = formatter.ReadObject(reader) as LogEntry;
                        // Reading stops at the first entry that is not a LogEntry with a command.
                        if (logEntry == null || logEntry.Command == null)
                        {
                            break;
                        }

                        Replay(logEntry.Command);
                    }
                }
            }
            // One final CommandCompleted with no command marks the end of the replay.
            OnCommandCompleted(new CommandCompletedEventArgs(null));
        }

        /// <summary>
        /// Writes a single log entry.
        /// </summary>
        /// <param name="command">The command that is executed.</param>
        /// <param name="cancel">Whether the command was canceled or not.</param>
        private void CreateLogEntry(Command command, bool cancel = false)
        {
            // Invisible commands are never written to the log.
            if (command.UndoBehavior == UndoBehavior.Invisible)
            {
                return;
            }
            if (!cancel)
            {
                LogFile.WriteLine(command);
            }
            else
            {
                LogFile.WriteLine("{0} canceled", command.Name);
            }
        }

        /// <summary>
        /// Updates the last log entry.
        /// </summary>
        /// <param name="command">The current command.</param>
        private void UpdateLogEntry(Command command)
        {
            if (command.UndoBehavior != UndoBehavior.Invisible)
            {
                // This assumes the last line is the entry for the previous command of the same
                // type, which Do checks before calling here.
                LogFile.RemoveLine(); // remove last line and replace it with this new one
                LogFile.WriteLine(command);
            }
        }

        /// <summary>
        /// Raises the CommandProgressChanged event.
        /// </summary>
        /// <remarks>
        /// Use this method to raise the CommandProgressChanged event in a class derived from CommandProcessor.
        /// </remarks>
        protected virtual void OnCommandProgressChanged(CommandProgressChangedEventArgs e)
        {
            EventsHelper.Raise(_commandProgressChanged, this, e);
        }

        /// <summary>
        /// Raises the CommandCompleted event. Can be called by derived classes.
        /// </summary>
        protected virtual void OnCommandCompleted(CommandCompletedEventArgs e)
        {
            EventsHelper.Raise(_commandCompleted, this, e);
        }

        /// <summary>
        /// Called to handle CommandInitialized events. Can be called by derived classes.
        /// </summary>
        /// <remarks>
        /// Raises the CommandInitialized event.
        /// </remarks>
        protected virtual void OnCommandInitialized(object sender, CommandStartedEventArgs e)
        {
            EventsHelper.Raise(_commandInitialized, this, e);
        }

        /// <summary>
        /// Raises the LongOperationStarted event.
        /// </summary>
        /// <remarks>Use this method to raise the LongOperationStarted event
        /// in a class derived from CommandProcessor</remarks>
        protected virtual void OnLongOperationStarted()
        {
            EventsHelper.Raise(_longOperationStarted, this, new EventArgs());
        }

        /// <summary>
        /// Raises the LongOperationCompleted event.
        /// </summary>
        /// <remarks>
        /// Use this method to raise the LongOperationCompleted event in a class derived from CommandProcessor.
        /// </remarks>
        protected virtual void OnLongOperationCompleted()
        {
            EventsHelper.Raise(_longOperationCompleted, this, new EventArgs());
        }

        /// <summary>
        /// Raises the HistoryChanged event.
        /// </summary>
        protected virtual void OnHistoryChanged()
        {
            EventsHelper.Raise(_historyChanged, this, EventArgs.Empty);
        }

        protected virtual void OnNewCommandThreadOpened(Thread thread, Command command)
        {
            EventsHelper.Raise(_newCommandThreadOpened, this, new CommandThreadEventArgs(thread, command));
        }

        protected virtual void OnCommandThreadClosing(Thread thread, Command command)
        {
            EventsHelper.Raise(_commandThreadClosing, this, new CommandThreadEventArgs(thread, command));
        }

        protected virtual void OnUpdateUI()
        {
            EventsHelper.Raise(_updateUI, this, EventArgs.Empty);
        }

        /// <summary>
        /// Creates the worker used for asynchronous command execution.
        /// </summary>
        /// <returns>A Worker.</returns>
        protected virtual Worker CreateAsyncCommandWorker()
        {
            return new Worker();
        }

        /// <summary>
        /// Updates the command history according to the undo behavior of command.
        /// </summary>
        /// <param name="command"></param>
        protected virtual void UpdateHistory(Command command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            switch (command.UndoBehavior)
            {
                // The pending NoPromptMacro is pushed even when it is empty. This keeps the
                // macro-then-command pairing that DoneCount, UndoneCount, UndoCore and RedoCore
                // rely on. After an Undo the top entry is the macro paired with the undone
                // command, so the next Normal command folds its pending NoPrompt commands into
                // that macro instead of pushing a second one.
                case UndoBehavior.Normal:
                    {
                        // fold last no prompt macro into preceding no prompt macro
                        if ((_commandHistory.DoneCount > 0) && (_commandHistory.PeekDone() is NoPromptMacro))
                        {
                            var noPromptMacro = (NoPromptMacro)_commandHistory.PeekDone();
                            foreach (var pendingCommand in _noPromptMacro)
                            {
                                noPromptMacro.Add(pendingCommand);
                            }
                        }
                        else
                        {
                            _commandHistory.Do(_noPromptMacro);
                        }
                        _noPromptMacro = new NoPromptMacro();
                        _commandHistory.Do(command);
                        break;
                    }
                case UndoBehavior.NoPrompt:
                    // NoPrompt commands collect here until the next Normal command stores them as
                    // a macro.
                    _noPromptMacro.Add(command);
                    break;
                case UndoBehavior.Block:
                    // Block empties the history and drops the pending macro.
                    _commandHistory.Clear();
                    _noPromptMacro = new NoPromptMacro();
                    break;
                case UndoBehavior.Ignore:
                case UndoBehavior.Invisible:
                    // No further action in case the command is ignored
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// The only work that UndoCommand does is calling UndoCore.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This method does nothing if there is nothing to undo.
        /// </para>
        /// </remarks>
        protected virtual void UndoCore()
        {
            if (DoneCount == 0)
            {
                return;
            }

            // if there is a pending no prompt macro, undo it
            if (_noPromptMacro != null)
            {
                _noPromptMacro.Undo();
                _noPromptMacro = new NoPromptMacro();
            }

            // Pending NoPrompt commands are undone first because they ran after the top entry.
            // Example with history M1 C1 M2 C2: the first Undo pops C2 and leaves M2 on top.
            var command = _commandHistory.Undo();
            command.Undo();

            // A macro on top means the previous Undo stopped inside a pair. The Normal command
            // beneath it is undone in the same step: from M1 C1 M2, this step undoes M2 and then
            // C1, leaving M1.
            if (command is NoPromptMacro)
            {
                command = _commandHistory.Undo();
                command.Undo();
            }

            // Undo(int), Redo and Repeat read this to report which history command the step
            // affected.
            _commandProcessorCommandCompletedCommand = command;
        }

        /// <summary>
        /// The only work that RedoCommand does is calling RedoCore.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This method does nothing if there is nothing to redo.
        /// </para>
        /// </remarks>
        protected virtual void RedoCore()
        {
            if (UndoneCount == 0)
            {
                return;
            }

            // if there is a pending no prompt macro, undo it
            if (_noPromptMacro != null)
            {
                _noPromptMacro.Undo();
                // NoPrompt commands done since the last Undo are rolled back and dropped here.
                // They are not kept anywhere in the history.
                _noPromptMacro = new NoPromptMacro();
            }

            // This mirrors UndoCore. After two undos the undone side holds C1 on top, then M2,
            // then C2, so the first Redo does only C1 and the second does M2 and C2 together.
            var command = _commandHistory.Redo();
            command.Do();

            if (command is NoPromptMacro)
            {
                command = _commandHistory.Redo();
                command.Do();
            }

            _commandProcessorCommandCompletedCommand = command;
        }

        /// <summary>
        /// Does the last executed command again.
        /// </summary>
        /// <returns>The return value of the repeated command.</returns>
        protected virtual bool RepeatCore()
        {
            if (!IsRepeatable)
            {
                return false;
            }
            var command = _commandHistory.PeekDone();
            if (command is NoPromptMacro)
            {
                command = _commandHistory.PeekPreviousDone();
            }
            _commandProcessorCommandCompletedCommand = command;
            // This reruns the instance taken from the history, through a Do nested inside the Do
            // for RepeatCommand. It is logged and goes into the history again, and the Initialized
            // and Completed events of the two calls nest.
            return Do(command);
        }

        [DataContract]
        private abstract class CommandProcessorCommand : Command
        {
            /// <summary>
            /// The Ignore behavior (Invisible for Repeat) keeps Undo, Redo and Repeat commands
            /// themselves out of the history in UpdateHistory.
            /// </summary>
            protected CommandProcessorCommand(CommandProcessor processor, int commandType = 0)
                : base(UndoBehavior.Ignore)
            {
                Processor = processor;
                CommandType = commandType;
            }
            protected CommandProcessor Processor { get; private set; }
            /// <summary>
            /// Instances made through the parameterless constructor, as CreateCommand does, have no
            /// processor. It is copied here from the registered template, which was built with this
            /// processor.
            /// </summary>
            protected override void SetDependenciesCore(Command template)
            {
                base.SetDependenciesCore(template);
                CommandType = template.CommandType;
                Processor = ((CommandProcessorCommand)template).Processor;
            }
        }

        [DataContract]
        private class UndoCommand : CommandProcessorCommand
        {
            public UndoCommand()
                : this(null)
            {
            }

            public UndoCommand(CommandProcessor processor, int commandType = 0)
                : base(processor, commandType)
            {
                // Each Undo runs as a long operation, so LongOperationStarted and
                // LongOperationCompleted surround it.
                IsLongOperation = true;
            }

            protected override bool DoCore()
            {
                Processor.UndoCore();

                return true;
            }
        }

        [DataContract]
        private class RedoCommand : CommandProcessorCommand
        {
            public RedoCommand()
                : this(null)
            {
            }

            public RedoCommand(CommandProcessor processor, int commandType = 0)
                : base(processor, commandType)
            {
            }

            protected override bool DoCore()
            {
                Processor.RedoCore();

                return true;
            }
        }

        [DataContract]
        private class RepeatCommand : CommandProcessorCommand
        {
            public RepeatCommand() : base(null) { }
            // Invisible keeps the repeat itself out of the log; only the command it reruns is written,
            // so a replay does that command once.
            public RepeatCommand(CommandProcessor processor, int commandType = 0) : base(processor, commandType) { UndoBehavior = UndoBehavior.Invisible; }

            protected override bool DoCore()
            {
                return Processor.RepeatCore();
            }
        }

        [DataContract]
        private class NoPromptMacro : MacroCommand
        {
            public NoPromptMacro()
                : base(string.Empty, false)
            {
                UndoBehavior = UndoBehavior.NoPrompt;
            }
            public override void Add(Command command)
            {
                if (command == null)
                {
                    throw new ArgumentNullException("command");
                }
                // Only NoPrompt commands may join a macro.
                if (command.UndoBehavior != UndoBehavior.NoPrompt)
                {
                    throw new ArgumentException("command");
                }
                base.Add(command);
            }
        }


    }

}
