/*
 * Base control for an options panel hosted by a FileDialogX, laid out in a label column and a
 * control column. The four column metrics take the dialog's values when the panel loads. Any later
 * change to one of them calls the subclass's UpdateItemsLayout to reposition its items.
 */
using System;
using System.Windows.Forms;

namespace Obroria.Windows.Forms
{
    public abstract class FileDialogOptionPanel : UserControl
    {
        #region Private members

        private FileDialogX _fileDialog;

        private int _labelColumnLeft;
        private int _labelColumnWidth;
        private int _controlColumnLeft;
        private int _controlColumnWidth;

        #endregion

        #region FileDialogOptionPanel(fileDialog)
        /// <summary>
        /// Initializes a new instance
        /// </summary>
        protected FileDialogOptionPanel(FileDialogX fileDialog)
        {
            // The dialog is read in OnLoad, so it must not be null by then.
            _fileDialog = fileDialog;
        }

        #endregion

        #region Internal properties

		#region LabelColumnLeft
		public int LabelColumnLeft 
		{
			get 	{ return _labelColumnLeft; }
			set
			{ 
				// Assigning the same value does nothing, so repeated assignments do not trigger a
				// relayout.
				if (_labelColumnLeft != value) 
				{
					_labelColumnLeft = value;
					UpdateItemsLayout();
				}
			}
		}

		#endregion

		#region LabelColumnWidth
		public int LabelColumnWidth 
		{
			get 	{ return _labelColumnWidth; }
			set
			{ 
				if (_labelColumnWidth != value) 
				{
					_labelColumnWidth = value;
					UpdateItemsLayout();
				}
			}
		}

		#endregion

		#region ControlColumnLeft

		public int ControlColumnLeft
		{
			get { return _controlColumnLeft; }
			set 
			{
				if (_controlColumnLeft != value)
				{
					_controlColumnLeft = value;
					UpdateItemsLayout();
				}
			}
		}

		#endregion

		#region ControlColumnWidth
		public int ControlColumnWidth 
		{
            get { return _controlColumnWidth; }
			set
			{ 
				if (_controlColumnWidth != value) 
				{
					_controlColumnWidth = value;
					UpdateItemsLayout();
				}
			}
		}
		#endregion

        #region FileDialog
        /// <summary>
        /// Gets a reference to the associated FileDialogX instance
        /// </summary>
        protected FileDialogX FileDialog
        {
            get { return _fileDialog; }
        }
        #endregion

		#endregion

		#region Abstract methods

		/// <summary>
		/// Called on load and on each changed column metric; implementations place their labels and
		/// controls from the four column properties.
		/// </summary>
		protected abstract void UpdateItemsLayout();

		#endregion

		#region Protected overriden methods

		protected override void OnLoad(EventArgs e)
        {
            // Writes the fields directly instead of through the setters, so layout runs once below
            // rather than once per changed value.
            _labelColumnLeft = FileDialog.LabelColumnLeft;
            _labelColumnWidth = FileDialog.LabelColumnWidth;
            _controlColumnLeft = FileDialog.ControlColumnLeft;
            _controlColumnWidth = FileDialog.ControlColumnWidth;
            UpdateItemsLayout();
            base.OnLoad(e);
        }

        #endregion
    }
}
