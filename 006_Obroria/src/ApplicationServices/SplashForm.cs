using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using Obroria.Windows.Forms;

namespace Obroria.ApplicationServices
{
	/// <summary>
	/// Splash window driven by a 50 ms timer. It fades in, paces its bar with fractions stored on
	/// the previous launch, then fades out and stores new ones.
	/// </summary>
	public class SplashForm : System.Windows.Forms.Form
	{
		#region Constants

		private const string IncrementPerTimerIntervalTag      = "Increment";
		private const string PreviousCompletitionPercentagesTag = "Percents";

		private const int TimerInterval                    = 50;        // milliseconds
		#endregion

		#region State variables

		private System.Windows.Forms.Label _statusLabel;
		private System.Windows.Forms.Label _remainingTimeLabel;
		
		private System.ComponentModel.IContainer _components;

		private ArrayList _actualTimes = new ArrayList();
		private ArrayList _previousCompletionFraction;

		private bool   _startSet;
		private bool   _fadeIn;
		private bool   _fadeOut;
		private bool   _firstLaunch;
		
		private double _completionFraction;
		private double _incrementPerTimerInterval = 0.015; // tuned for 50ms timer interval
		private double _lastCompletionFraction;

		private DateTime _start;

		private string _statusText;
		private int    _actualTicks;
		/// <summary>
		/// Entry 0 is the first checkpoint, taken at the reference start (about 0), so the first
		/// target is entry 1.
		/// </summary>
		private int    _index = 1;

		private Rectangle _currentProgressRectangle;

		private FlickerFreePanel _progressBarPanel;
		private System.Windows.Forms.Timer _timer;
		#endregion

		#region Public interface

		public SplashForm()
		{
			InitializeComponent();

			MinimumTime      = TimeSpan.FromSeconds(2);
			FadeInTime       = TimeSpan.FromSeconds(1);
			FadeOutTime      = TimeSpan.FromMilliseconds(500);
			ShowInTaskbar    = false;
			Opacity          = 0;

            ProgressBarColor1 = Color.FromArgb(58, 96, 151);
            ProgressBarColor2 = Color.FromArgb(181, 237, 254);
		}
		#region Dispose

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( _components != null )
					_components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Properties

		public TimeSpan MinimumTime { get; set; }

        public TimeSpan FadeInTime { get; set; }

        public TimeSpan FadeOutTime { get; set; }

        public Rectangle ProgressBarBounds { get; set; }

        public Color ProgressBarColor1 { get; set; }

        public Color ProgressBarColor2 { get; set; }

        public Rectangle StatusLabelBounds { get; set; }

        public Rectangle RemainingTimeLabelBounds { get; set; }

        public ApplicationSettings ApplicationSettings { get; set; }

		private double OpacityDecrement
		{
			get
			{
				// At 500 ms this is 50/500 = 0.1, so the fade-out takes ten ticks.
				return TimerInterval/FadeOutTime.TotalMilliseconds;
			}
		}

		private double OpacityIncrement
		{
			get
			{
				// At 1 s this is 50/1000 = 0.05, so the fade-in takes twenty ticks.
				return TimerInterval/FadeInTime.TotalMilliseconds;
			}
		}

		#endregion

		#region Methods

		public void FadeIn()
		{
			// The form takes its size from the background image, so BackgroundImage must be set
			// first.
			ClientSize = BackgroundImage.Size;
			
			// Set flag so the tick event starts affecting the opacity
			_fadeIn        = true;

			_timer.Interval = TimerInterval;
			_timer.Start();
		}

		/// <summary>
		/// Fade Out (hide) our form
		/// </summary>
		public void FadeOut()
		{
			// Wait here for minimum time
			while (_actualTicks*TimerInterval < MinimumTime.TotalMilliseconds) 
				Thread.Sleep(TimerInterval);

			int fadeOutStartTicks = _actualTicks;

			_fadeOut        = true;

			//wait here for fade out
			while ((_actualTicks - fadeOutStartTicks)*TimerInterval < FadeOutTime.TotalMilliseconds) 
				Thread.Sleep(TimerInterval);
		}

		public void SetStatus(string status)
		{
			_statusText = status;
		}

		/// <summary>
		/// Marks a checkpoint. The first call fixes the start and loads stored timings. Each call
		/// records the elapsed time and moves the bar's target.
		/// </summary>
		public void SetReference()
		{
			if (!_startSet)
			{
				_startSet = true;
				_start    = DateTime.Now;
				ReadIncrements();
			}

			double actual = ElapsedMillisecondsSinceLaunch();
			_actualTimes.Add(actual);

			// Snap the animated position to the old target so lag does not carry over between
			// checkpoints.
			_lastCompletionFraction = _completionFraction;
			if (_previousCompletionFraction != null && _index < _previousCompletionFraction.Count)
				_completionFraction = (double) _previousCompletionFraction[_index++];
			else
				_completionFraction = _index > 0 ? 1 : 0;
		}
		#endregion
		#endregion

		#region Implementation

		private double ElapsedMillisecondsSinceLaunch()
		{
			return (DateTime.Now - _start).TotalMilliseconds;
		}

		private void ReadIncrements()
		{
			// Get our application settings
			string valueRead = ApplicationSettings.GetValue(IncrementPerTimerIntervalTag, "0.0015");
			double increment;
			// Invariant culture, so "0.0125" parses the same under any locale.
			_incrementPerTimerInterval = double.TryParse(valueRead, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out increment) ? increment : 0.0015;
            valueRead = ApplicationSettings.GetValue(PreviousCompletitionPercentagesTag);

			// Collection of previous completion percentages (doubles)
			if (valueRead != "")
			{
				// We have stored percentages?
				// Then populate our collection with those percentages
				_previousCompletionFraction = new ArrayList();
				// Split() splits on whitespace. The trailing space from StoreIncrements leaves an
				// empty last token, which fails to parse and becomes 1.
				string[] tokens = valueRead.Split();
				foreach (string t in tokens)
				{
                    double fraction;
                    _previousCompletionFraction.Add(double.TryParse(t, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out fraction) ? fraction : 1);
				}
			}
			else
			{
				// With nothing stored, the bar is never drawn and the remaining-time label is
				// blank.
				_firstLaunch = true;
                SetRemainingTimeCrossThread("");
			}
		}

		private void StoreIncrements()
		{
			string toBeStored = "";

			double actual = ElapsedMillisecondsSinceLaunch();
			for (int i = 0; i < _actualTimes.Count; i++)
			{
				// Each checkpoint as a share of total time: 400 ms of 2000 ms is stored as "0.2".
				toBeStored += ((double) _actualTimes[i]/actual).ToString("0.####", System.Globalization.NumberFormatInfo.InvariantInfo) + " ";
			}

			// Save the percentages
			ApplicationSettings.SetValue(PreviousCompletitionPercentagesTag, toBeStored);

			// Save the increment
			_incrementPerTimerInterval = 1d/_actualTicks;
            ApplicationSettings.SetValue(IncrementPerTimerIntervalTag, _incrementPerTimerInterval.ToString("#.000000", System.Globalization.NumberFormatInfo.InvariantInfo));
		}
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// important to do this in OnLoad event, since we need the form to be real for this to work fine.
			_progressBarPanel.Bounds       = ProgressBarBounds;
			_statusLabel.Bounds            = StatusLabelBounds;
			_remainingTimeLabel.Bounds     = RemainingTimeLabelBounds;
		}

		private void Timer_Tick(object sender, System.EventArgs e)
		{
			// SetStatus only stores the text. The label is updated here on the form's thread.
			_statusLabel.Text = _statusText;
			_actualTicks++;
			// Effect Fade In?
			if (_fadeIn)
			{
				Opacity += OpacityIncrement;

				if (Opacity >= 1) _fadeIn = false;
			}
			else if (_fadeOut)
			{
				Opacity -= OpacityDecrement;
				
				if (Opacity <= 0)
				{
					_fadeOut = false;
					// Timings are saved only when the fade-out finishes.
					StoreIncrements();
					_timer.Stop();
					Close();
				}
			}
			
			if (!_firstLaunch && _lastCompletionFraction < _completionFraction)
			{
				// The position can pass the target by less than one increment before this stops.
				_lastCompletionFraction += _incrementPerTimerInterval;
				int newWidth   = (int) Math.Floor(_progressBarPanel.ClientRectangle.Width*_lastCompletionFraction);
				int fixedHeighth = _progressBarPanel.ClientRectangle.Height;
				int fixedLeft = _progressBarPanel.ClientRectangle.X;
				int fixTop   = _progressBarPanel.ClientRectangle.Y;
						
				if (newWidth > 0 && fixedHeighth > 0)
				{
					_currentProgressRectangle = new Rectangle(fixedLeft, fixTop, newWidth, fixedHeighth);
					_progressBarPanel.Invalidate(_currentProgressRectangle);
					_progressBarPanel.Refresh();

					// Display about the remaining time?
					int remainingSeconds = 1 + (int) (TimerInterval*((1 - _lastCompletionFraction)/_incrementPerTimerInterval))/1000;
                    SetRemainingTimeCrossThread(remainingSeconds == 1 ? "1 second remaining" : string.Format("{0} seconds remaining", remainingSeconds));
				}
			}
		}

		private void SetRemainingTimeCrossThread(string text)
		{
            // ReadIncrements runs on whichever thread calls SetReference.
            if (InvokeRequired)
				Invoke(new MethodInvoker(() => SetRemainingTimeCrossThread(text) ));
			else
				_remainingTimeLabel.Text = text;
		}

		private void PanelStatus_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (_firstLaunch || _currentProgressRectangle.Width <= 0 || e.ClipRectangle.Width <= 0 || _actualTicks == 0) return;

			using (LinearGradientBrush brush = new LinearGradientBrush(_currentProgressRectangle, ProgressBarColor1, ProgressBarColor2, LinearGradientMode.Horizontal))
			{
				e.Graphics.FillRectangle(brush, _currentProgressRectangle);
			}
        }
        #endregion

        private void InitializeComponent()
        {
            this._components = new System.ComponentModel.Container();
            this._statusLabel = new System.Windows.Forms.Label();
            this._progressBarPanel = new Obroria.Windows.Forms.FlickerFreePanel();
            this._remainingTimeLabel = new System.Windows.Forms.Label();
            this._timer = new System.Windows.Forms.Timer(this._components);
            this.SuspendLayout();
            // 
            // _statusLabel
            // 
            this._statusLabel.BackColor = System.Drawing.Color.Transparent;
            this._statusLabel.Location = new System.Drawing.Point(112, 125);
            this._statusLabel.Name = "_statusLabel";
            this._statusLabel.Size = new System.Drawing.Size(279, 14);
            this._statusLabel.TabIndex = 0;
            // 
            // _progressBarPanel
            // 
            this._progressBarPanel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._progressBarPanel.BackColor = System.Drawing.Color.Transparent;
            this._progressBarPanel.Location = new System.Drawing.Point(115, 142);
            this._progressBarPanel.Name = "_progressBarPanel";
            this._progressBarPanel.Size = new System.Drawing.Size(279, 24);
            this._progressBarPanel.TabIndex = 1;
            this._progressBarPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.PanelStatus_Paint);
            // 
            // _remainingTimeLabel
            // 
            this._remainingTimeLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._remainingTimeLabel.BackColor = System.Drawing.Color.Transparent;
            this._remainingTimeLabel.Location = new System.Drawing.Point(112, 169);
            this._remainingTimeLabel.Name = "_remainingTimeLabel";
            this._remainingTimeLabel.Size = new System.Drawing.Size(279, 16);
            this._remainingTimeLabel.TabIndex = 2;
            this._remainingTimeLabel.Text = "Time remaining";
            // 
            // _timer
            // 
            this._timer.Tick += new System.EventHandler(this.Timer_Tick);
            // 
            // SplashForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.LightGray;
            this.ClientSize = new System.Drawing.Size(421, 221);
            this.Controls.Add(this._remainingTimeLabel);
            this.Controls.Add(this._progressBarPanel);
            this.Controls.Add(this._statusLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SplashForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SplashScreen";
            this.ResumeLayout(false);

        }
	}
}
