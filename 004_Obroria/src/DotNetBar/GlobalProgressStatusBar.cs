using DevComponents.DotNetBar;

namespace Obroria.DotNetBar
{
    /// <summary>
    /// A Global Progress Status Bar that features two progress bars (one for GlobalProgress and one for displaying SingleStep Progress) and a discrete Field for status text.
    /// Also specifies semantics for using the status bar
    /// </summary>
    /// <remarks>
    /// Semantics define when each piece of code can be used.
    /// 
    /// Progress Status: Status Text and Global progress and SingleStep Progress(all can be applied at once).
    /// </remarks>
    public class GlobalProgressStatusBar : Bar
    {
        private ProgressBarItem _globalProgressBar;
        private ProgressBarItem _singleStepProgressBar;
        private LabelItem _statusLabel;
        private LabelItem _processLabel;
        private IProgressProvider _globalProgressProvider;
        private IProgressProvider _singleStepProgressProvider;

        /// <summary>
        /// Creates a new Global Progress Status bar
        /// </summary>
        public GlobalProgressStatusBar()
        {
            AccessibleDescription = "Status Bar";
            AccessibleName = "Status Bar";
            GrabHandleStyle = eGrabHandleStyle.Office2007StatusSizingGrip;
            Stretch = true;
            Style = eDotNetBarStyle.Office2007;
            TabStop = false;

            InitializeProgressBars();
        }

        /// <summary>
        /// Detaches from both providers before the bar is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                GlobalProgressProvider = null;
                SingleStepProgressProvider = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the progressbars and the label items and adds them to the bar.
        /// </summary>
        private void InitializeProgressBars()
        {
            // The global bar and the process label each start a group, splitting the bar into two
            // sections.
            _globalProgressBar = new ProgressBarItem { BeginGroup = true, TextVisible = true };
            _singleStepProgressBar = new ProgressBarItem
                                     {
                                         BeginGroup = false,
                                         ItemAlignment = eItemAlignment.Far,
                                         TextVisible = true
                                     };
            _statusLabel = new LabelItem
                           {
                               BeginGroup = false,
                               BorderType = eBorderType.None,
                               Text = string.Empty,
                               PaddingLeft = 5,
                               PaddingRight = 5,
                               ItemAlignment = eItemAlignment.Far,
                               Width = 100
                           }; 
            // AutoExpand lets the process label take the space the fixed-width items leave.
            _processLabel = new LabelItem
                            {
                                BeginGroup = true,
                                BorderType = eBorderType.None,
                                Text = string.Empty,
                                PaddingLeft = 5,
                                PaddingRight = 5,
                                ItemAlignment = eItemAlignment.Near,
                                AutoExpand = true
                            };

            // Items are added in this order; their placement also depends on each one's
            // ItemAlignment.
            Items.Add(_processLabel);
            Items.Add(_singleStepProgressBar);
            Items.Add(_statusLabel);
            Items.Add(_globalProgressBar);
        }

        /// <summary>
        /// Gets/Sets the text in the User Status field
        /// </summary>
        public string StatusText { get; set; }

        /// <summary>
        /// Gets/Sets the IProgressProvider that provides values for the the Global Progress Bar
        /// </summary>
        public IProgressProvider GlobalProgressProvider
        {
            get { return _globalProgressProvider; }
            set
            {
                // Setting the same provider again does nothing, so handlers are never attached
                // twice.
                if (_globalProgressProvider != value)
                {
                    //stop previous globalprogressproviderbinding
                    if (_globalProgressProvider != null)
                    {
                        // Handlers are detached from the old provider first so it can no longer
                        // update the bar.
                        _globalProgressProvider.Changed -= GlobalProgressProviderChanged;
                        _globalProgressProvider.StatusTextChanged -= GlobalProgressProviderStatusTextChanged;
                        // Finished goes to the same handler as Changed; the update resets the bar
                        // once IsFinished is true.
                        _globalProgressProvider.Finished -= GlobalProgressProviderChanged;
                    }

                    _globalProgressProvider = value;

                    //Start New GlobalProgressProviderBinding
                    if (_globalProgressProvider != null)
                    {
                        // The current state is shown at once, before any event arrives; setting
                        // null leaves the bar showing its last values.
                        UpdateGlobalProgressBar(_globalProgressProvider);
                        _globalProgressProvider.Changed += GlobalProgressProviderChanged;
                        _globalProgressProvider.StatusTextChanged += GlobalProgressProviderStatusTextChanged;
                        _globalProgressProvider.Finished += GlobalProgressProviderChanged;
                    }
                }
            }
        }
        /// <summary>
        /// Gets/Sets the IProgressProvider that provides values for the the SingleStep Progress Bar
        /// </summary>
        public IProgressProvider SingleStepProgressProvider
        {
            get { return _singleStepProgressProvider; }
            set
            {
                if (_singleStepProgressProvider != value)
                {
                    //stop previous singlestepprogressproviderbinding
                    if (_singleStepProgressProvider != null)
                    {
                        // Only Changed and Finished are observed here; single-step status text is
                        // read during those updates.
                        _singleStepProgressProvider.Changed -= SingleStepProgressProviderChanged;
                        _singleStepProgressProvider.Finished -= SingleStepProgressProviderChanged;
                    }

                    _singleStepProgressProvider = value;

                    //Start New SingleStepProgressProviderBinding
                    if (_singleStepProgressProvider != null)
                    {
                        UpdateSingleStepProgressBar(_singleStepProgressProvider);
                        _singleStepProgressProvider.Changed += SingleStepProgressProviderChanged;
                        _singleStepProgressProvider.Finished += SingleStepProgressProviderChanged;
                    }
                }
            }
        }

        private void GlobalProgressProviderChanged(object sender, System.EventArgs e)
        {
            // The sender must be the provider itself, otherwise the cast throws
            // InvalidCastException.
            IProgressProvider source = (IProgressProvider) sender;
            UpdateGlobalProgressBar(source);
        }

        private void GlobalProgressProviderStatusTextChanged(object sender, System.EventArgs e)
        {
            IProgressProvider source = (IProgressProvider) sender;
            // The global status text is kept as the fallback for the process label.
            StatusText = source.StatusText;
            _processLabel.Text = StatusText;
        }

        private void SingleStepProgressProviderChanged(object sender, System.EventArgs e)
        {
            IProgressProvider source = (IProgressProvider) sender;
            UpdateSingleStepProgressBar(source);
        }

        private void UpdateSingleStepProgressBar(IProgressProvider prog)
        {
            int progress = System.Convert.ToInt32(prog.Progress);
            // Finished clears the step bar to 0 with no text and returns the label to the global
            // status text.
            if (prog.IsFinished)
            {
                _processLabel.Text = StatusText;
                _singleStepProgressBar.Value = 0;
                _singleStepProgressBar.Text = "";
            }
            else
            {
                // Blank or whitespace step text falls back to the global status text.
                _processLabel.Text = string.IsNullOrWhiteSpace(prog.StatusText) ? StatusText : prog.StatusText;
                _singleStepProgressBar.Value = progress;
                // A progress of 42 shows as "42%".
                _singleStepProgressBar.Text = progress + "%";
            }
        }

        private void UpdateGlobalProgressBar(IProgressProvider prog)
        {
            int progress = System.Convert.ToInt32(prog.Progress);

            // Unlike the step bar, finishing the global provider leaves the labels untouched.
            if (prog.IsFinished)
            {
                _globalProgressBar.Value = 0;
                _globalProgressBar.Text = "";
            }
            else
            {
                _globalProgressBar.Value = progress;
                _globalProgressBar.Text = progress + "%";
            }
        }
    }
}
