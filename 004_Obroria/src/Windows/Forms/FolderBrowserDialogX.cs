using System;
using System.Windows.Forms;
using Obroria.Windows.Platform;
using System.ComponentModel;
using Obroria;

namespace Obroria.Windows.Forms
{
    /// <summary>
    /// Folder browser dialog
    /// </summary>
    public class FolderBrowserDialogX : CommonDialogX
    {
        /// <summary>
        /// The folder browser needs only background theming, with no extension layout, so the base
        /// native class is used unchanged.
        /// </summary>
        private class NativeFolderBrowserDialog : NativeCommonDialog
        {
            public NativeFolderBrowserDialog(IntPtr handle)
                : base(handle)
            { }
        }
        public FolderBrowserDialogX()
            : base(new FolderBrowserDialog())
        { }

        [DefaultValue("")]
        public string Description
        {
            get { return FolderBrowserDialog.Description; }
            set { FolderBrowserDialog.Description = value; }
        }
        [DefaultValue("Environment.SpecialFolder.Desktop")]
        public Environment.SpecialFolder RootFolder
        {
            get { return FolderBrowserDialog.RootFolder; }
            set { FolderBrowserDialog.RootFolder = value; }
        }
        [DefaultValue("")]
        public string SelectedPath
        {
            get { return FolderBrowserDialog.SelectedPath; }
            set { FolderBrowserDialog.SelectedPath = value; }
        }
        [DefaultValue("true")]
        public bool ShowNewFolderButton
        {
            get { return FolderBrowserDialog.ShowNewFolderButton; }
            set { FolderBrowserDialog.ShowNewFolderButton = value; }
        }
        /// <summary>
        /// The cast holds because the only constructor passes a FolderBrowserDialog.
        /// </summary>
        protected FolderBrowserDialog FolderBrowserDialog { get { return (FolderBrowserDialog)CommonDialog; } }
        /// <summary>
        /// Wraps the dialog handle so the browser gets the common background theming.
        /// </summary>
        protected override NativeCommonDialog CreateNativeDialogCore(IntPtr hwnd)
        {
            return new NativeFolderBrowserDialog(hwnd);
        }
    }
}
