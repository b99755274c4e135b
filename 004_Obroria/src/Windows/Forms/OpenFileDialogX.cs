using System.Windows.Forms;
using System.IO;
using System.ComponentModel;

namespace Obroria.Windows.Forms
{
    /// <summary>
    /// Open-file variant. It adds the multi-select and read-only options, and it does no extra
    /// checks on FileOk.
    /// </summary>
    public class OpenFileDialogX : FileDialogX
    {
        public OpenFileDialogX()
            : base(new OpenFileDialog())
        { }

        [DefaultValue(false)]
        public bool Multiselect
        {
            get { return OpenFileDialog.Multiselect; }
            set { OpenFileDialog.Multiselect = value; }
        }

        [DefaultValue(false)]
        public bool ReadOnlyChecked
        {
            get { return OpenFileDialog.ReadOnlyChecked; }
            set { OpenFileDialog.ReadOnlyChecked = value; }
        }

        [DefaultValue(false)]
        public bool ShowReadOnly
        {
            get { return OpenFileDialog.ShowReadOnly; }
            set { OpenFileDialog.ShowReadOnly = value; }
        }

        protected OpenFileDialog OpenFileDialog { get { return (OpenFileDialog)CommonDialog; } }

        /// <summary>
        /// Opens the file named by FileName with read-only access.
        /// </summary>
        public Stream OpenFile()
        {
            return OpenFileDialog.OpenFile();
        }
    }
}
