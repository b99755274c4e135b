/*
 * Wraps a Windows Forms common dialog so that a native wrapper can be attached to the dialog's
 * window while it is open, letting subclasses restyle it, host an extension control and relay
 * resizes. ShowDialog shows a hidden, off-screen DummyForm as the owner and then runs the wrapped
 * dialog. On the first matching message, the dummy hands that message's LParam window handle to
 * CreateNativeDialog, which calls the subclass's CreateNativeDialogCore, applies Style and
 * forwards Resize. Closing the dummy disposes the native wrapper, so it lives only for one
 * ShowDialog call.
 */
using System;
using System.Windows.Forms;
using Obroria;
using Obroria.Windows.Platform;
using DevComponents.DotNetBar;

namespace Obroria.Windows.Forms
{
    public abstract class CommonDialogX : System.ComponentModel.Component
    {
		#region Private members

		private readonly CommonDialog Dialog;

		private NativeCommonDialog _nativeDialog;
		private UserControl _dialogExtension;
		private eStyle _style;
        
		#endregion

		protected CommonDialogX(CommonDialog dialog)
		{
			DialogExtensionSide = DialogExtensionLocation.Bottom;
			this.Dialog = dialog;
		}

		#region Events

        public event EventHandler Resize;

		#endregion

		#region Public properties

        public UserControl DialogExtension
        {
            get { return _dialogExtension; }
            set 
            {
                if (_dialogExtension != value)
                {
                    _dialogExtension = value;
                    if (_dialogExtension != null)
                    {
                        // The handler reads the fields when the control loads, by which time the
                        // native wrapper exists, so the extension takes the dialog's background
                        // color.
                        _dialogExtension.Load += (sender, e) => {
                            if (_dialogExtension != null && _nativeDialog != null)
                                _dialogExtension.BackColor = _nativeDialog.BackColor;
                        };
                    }
                }
            }
        }

        [System.ComponentModel.DefaultValue(DialogExtensionLocation.Bottom)]
        public DialogExtensionLocation DialogExtensionSide { 
			get; 
			set; 
		}

        public object Tag
        {
            get { return CommonDialog.Tag; }
            set { CommonDialog.Tag = value; }
        }

        public eStyle Style 
        { 
			get { return _style; }
			set 
            { 
				_style = value; 
                // Before the dialog is shown there is no wrapper; CreateNativeDialog copies the
                // stored value at that point.
                if (NativCommonDialog != null)
					NativCommonDialog.Style = _style; 
            } 
        }

		protected CommonDialog CommonDialog
		{
			get { return Dialog; }
		}

		protected NativeCommonDialog NativCommonDialog
		{
			get { return _nativeDialog; }
		}

		#endregion

		#region Public methods

        public DialogResult ShowDialog()
        {
			return ShowDialog(Form.ActiveForm);
        } 

        public virtual DialogResult ShowDialog(IWin32Window owner)
        {
			var form = new DummyForm(this);
			form.Show(owner);
			// Hides the shown dummy without moving, resizing or activating it, so no window
			// flashes up.
			Native.SetWindowPos(form.Handle, IntPtr.Zero, 0, 0, 0, 0,
				SetWindowPosFlags.IgnoreResize | SetWindowPosFlags.IgnoreMove | SetWindowPosFlags.DoNotActivate
				| SetWindowPosFlags.HideWindow | SetWindowPosFlags.DoNotChangeOwnerZOrder);
			// Set only after Show, so messages the dummy gets while it is being shown do not
			// create the wrapper.
			form.WatchForActivate = true;
			var result = CommonDialog.ShowDialog(form);
			form.Close();
			form.Dispose();
			// Lets pending window messages from the closed dialog and dummy be processed before
			// the result is returned.
			Application.DoEvents();
			return result;
        }

        public void Reset()
        {
            CommonDialog.Reset();
        }

        public override string ToString()
        {
            return CommonDialog.ToString();
        }

        #endregion

        #region Protected methods

        protected void CreateNativeDialog(IntPtr hwnd)
        {
            _nativeDialog = CreateNativeDialogCore(hwnd);
            _nativeDialog.Style = this.Style;
            _nativeDialog.Resize += (sender, e) => {
                OnResize();
            };
        }
		
		protected virtual void DisposeNativeDialog()
        {
            if (_nativeDialog != null)
                _nativeDialog.Dispose();
        }

        protected virtual void OnResize()
        {
            EventsHelper.Raise(Resize, this, new EventArgs());
        }

		protected abstract NativeCommonDialog CreateNativeDialogCore(IntPtr hwnd);

		#endregion

		#region Nested types
		protected class DummyForm : Form
		{
			#region Private members

			private CommonDialogX _commonDialogX;
			private bool _watchForActivate;

			#endregion

			#region Constructors

			public DummyForm(CommonDialogX commonDialogX)
			{
				_commonDialogX = commonDialogX;
				Text = "";
				StartPosition = FormStartPosition.Manual;
				// Far off-screen with zero size, so the owner is never visible even before it is
				// hidden.
				Location = new System.Drawing.Point(-32768, -32768);
				Size = System.Drawing.Size.Empty;
				ShowInTaskbar = false;
			}

			#endregion

			#region Internal properties

			public bool WatchForActivate
			{
				get { return _watchForActivate; }
				set { _watchForActivate = value; }
			}
			#endregion

			#region Overriden methods

			protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
			{
				_commonDialogX.DisposeNativeDialog();
				base.OnClosing(e);
			}

			protected override void WndProc(ref Message m)
			{
				// Cleared at once, so only the first matching message after WatchForActivate is
				// set creates a wrapper.
				if (WatchForActivate && m.Msg == 0x6)
				{
					WatchForActivate = false;
					// Create the native dialog wrapper for the window taking activation from this owner form
					_commonDialogX.CreateNativeDialog(m.LParam);
				}
				base.WndProc(ref m);
			}

			#endregion
		}

		#endregion
	}
}
