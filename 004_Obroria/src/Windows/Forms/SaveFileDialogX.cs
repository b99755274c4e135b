using System.Windows.Forms;
using Obroria.Windows.Platform;
using System.IO;
using System.ComponentModel;
using DevComponents.DotNetBar;

namespace Obroria.Windows.Forms
{
    public class SaveFileDialogX : FileDialogX
    {
        /// <summary>
        /// Replaces the native overwrite prompt with a themed one. True matches the standard
        /// default.
        /// </summary>
        private bool _overwritePrompt = true;

        public SaveFileDialogX()
            : base(new SaveFileDialog())
        {
            // Turned off so the native prompt and the themed prompt never both appear for the same
            // file.
            SaveFileDialog.OverwritePrompt = false;
        }

        [DefaultValue(false)]
        public bool CreatePrompt
        {
            get { return SaveFileDialog.CreatePrompt; }
            set { SaveFileDialog.CreatePrompt = value; }
        }

        [DefaultValue(true)]
        public bool OverwritePrompt
        {
            get { return _overwritePrompt; }
            set { _overwritePrompt = value; }
        }

        protected SaveFileDialog SaveFileDialog { get { return (SaveFileDialog)CommonDialog; } }

        public Stream OpenFile()
        {
            return SaveFileDialog.OpenFile();
        }

        protected override void OnFileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps the dialog open so that the user can pick another name.
            if (CheckFileName() == true)
                base.OnFileOk(sender, e);
            else
                e.Cancel = true;
        }

        protected virtual bool CheckFileName()
        {
            if (OverwritePrompt && File.Exists(FileName))
            {
                if (ShowOverwritePrompt() == DialogResult.No)
                {
                    // Returns the focus to the file-name box for a new name.
                    NativeFileDialog.FilenameCombo.Focus();
                    return false;
                }
            }

            return true;
        }

        protected virtual DialogResult ShowOverwritePrompt()
        {
            return MessageBoxEx.Show(
                string.Format("{0} already exists.\nDo you want to overwrite file?", FileName),
                Title != string.Empty ? Title : NativCommonDialog.Text,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Exclamation);
        }
    }
}
