using System;
using System.Runtime.Serialization;

namespace Obroria.Patterns
{
    /// <summary>
    /// Base for operations run through Do, Replay or Update. Each path ends in OnCommandCompleted,
    /// which marks completion, resets via CleanUp and raises CommandCompleted.
    /// </summary>
    [DataContract]
    
    public abstract class Command
    {
        private string _name;
        private bool _isLongOperation;
        private double _progressPercentage;
        public event EventHandler ProgressChanged;

        public event EventHandler CommandCompleted;


        protected abstract bool DoCore();


        protected Command(UndoBehavior undoBehavior = UndoBehavior.Normal)
            : this(null, undoBehavior, false)
        {
        }
        protected Command(string name, UndoBehavior undoBehavior, bool reapeatable, int commandType = 0)
        {
            Name = name;
            UndoBehavior = undoBehavior;
            IsRepeatable = reapeatable;
            CommandType = commandType;
        }

        public UndoBehavior UndoBehavior { get; protected set; }

        [DataMember]
        public string Name
        {
            // A null name is reported and serialized as "Undefined", never as null.
            get { return _name ?? "Undefined"; }
            protected set { _name = value; }
        }

        public bool IsRepeatable { get; protected set; }

        [DataMember(EmitDefaultValue = false)]
        public int CommandType { get; protected set; }

        public bool ExceptionHasOccured { get; private set; }

        public bool HasExecuted { get; private set; }

        public bool IsCanceled { get; private set; }

        public bool HasCompleted { get; private set; }

        public bool HasCompletedSuccessfully
        {
            get { return HasCompleted && !IsCanceled && !ExceptionHasOccured; }
        }

        public bool IsUpdateCommand { get; set; }


        public bool IsLongOperation
        {
            // This is always true while ReportsProgress is set. Assign IsLongOperation before
            // turning ReportsProgress on, or the setter throws.
            get { return ReportsProgress || _isLongOperation; }
            protected set
            {
                if (ReportsProgress)
                {
                    throw new InvalidOperationException(
                        "Setting IsLongOperation not supported, because ReportsProgress = true");
                }
                _isLongOperation = value;
            }
        }

        public bool ReportsProgress { get; protected set; }

        public virtual double ProgressPercentage
        {
            get { return _progressPercentage; }
            protected set
            {
                // Only an actual change notifies, and OnProgressChanged raises the event only when
                // ReportsProgress is true.
                if (_progressPercentage != value)
                {
                    _progressPercentage = value;

                    OnProgressChanged();
                }
            }
        }

        public virtual string DebugMessage { get { return Name; } }

        protected bool CancellationPending { get; set; }


        public void SetDependencies(Command template)
        {
            SetDependenciesCore(template);
        }

        /// <summary>
        /// Copies undo, repeat and progress settings but not Name or CommandType. A null template
        /// throws NullReferenceException.
        /// </summary>
        protected virtual void SetDependenciesCore(Command template)
        {
            UndoBehavior = template.UndoBehavior;
            IsRepeatable = template.IsRepeatable;
            ReportsProgress = template.ReportsProgress;
        }

        internal void Initialize(bool ignoreUndoBehavior = false)
        {
            if (ignoreUndoBehavior)
                UndoBehavior = UndoBehavior.Ignore;

            ProgressPercentage = 0;
            InitializeCore();
        }

        internal void CleanUp()
        {
            CancellationPending = false;
            ProgressPercentage = 100;
            CleanUpCore();
        }


        internal bool Do()
        {
            bool exec;
            try
            {
                exec = DoCore();
                ProgressPercentage = 100;
                // Cancellation is only noticed after DoCore returns. Progress still goes to 100
                // and the command counts as completed but canceled.
                if (CancellationPending)
                {
                    CancellationPending = false;
                    IsCanceled = true;
                }
            }
            catch (Exception e)
            {
                // On failure, HandleException raises CommandCompleted before the exception is
                // rethrown, and HasExecuted is left unchanged.
                HandleException(e);
                throw;
            }
            HasExecuted = exec;
            OnCommandCompleted();
            return exec;
        }

        internal bool Update(Command command)
        {
            ProgressPercentage = 0;
            var res = UpdateCore(command);
            ProgressPercentage = 100;
            HasExecuted = res;

            OnCommandCompleted();

            return res;
        }

        protected virtual void HandleException(Exception exception)
        {
            ProgressPercentage = 100;
            // This is set before the completion event so handlers see HasCompletedSuccessfully as
            // false.
            ExceptionHasOccured = true;

            OnCommandCompleted();
        }

        internal void Undo()
        {
            UndoCore();
        }

        internal bool Replay()
        {
            bool res;
            try
            {
                ProgressPercentage = 0;
                res = ReplayCore();
                ProgressPercentage = 100;
            }
            catch (Exception e)
            {
                HandleException(e);
                throw;
            }

            HasExecuted = res;

            OnCommandCompleted();

            return res;
        }

        internal void Cancel()
        {
            CancellationPending = true;
            CancelCore();
        }

        protected virtual void InitializeCore()
        {
        }

        protected virtual void CleanUpCore()
        {
        }

        /// <summary>
        /// By default, update and replay simply run DoCore again.
        /// </summary>
        protected virtual bool UpdateCore(Command command)
        {
            return DoCore();
        }
        
        protected virtual void UndoCore()
        {
            // Undo is unsupported unless a subclass overrides this.
            throw new NotSupportedException();
        }

        protected virtual bool ReplayCore()
        {
            return DoCore();
        }

        protected virtual void CancelCore()
        {
        }

        protected virtual void OnProgressChanged()
        {
            if (ReportsProgress)
                EventsHelper.Raise(ProgressChanged, this, EventArgs.Empty);
        }

        protected virtual void OnCommandCompleted()
        {
            // HasCompleted is set before CleanUp and the event so handlers read the final state.
            // CleanUp also clears any pending cancel request.
            HasCompleted = true;

            CleanUp();

            EventsHelper.Raise(CommandCompleted, this, new EventArgs());
        }
    }
}
