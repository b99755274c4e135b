using System;
using System.Text;
using DevComponents.DotNetBar;
using System.Windows.Forms;
using Obroria.Windows.Platform;
using System.Drawing;
using Obroria;
using System.ComponentModel;
using DevComponents.DotNetBar.Rendering;
using System.Runtime.InteropServices;

namespace Obroria.Windows.Forms
{
    /// <summary>
    /// Base for the themed open and save dialogs. It forwards the common FileDialog properties and
    /// hooks the native dialog window so that an extension panel can be laid out beside or below
    /// it.
    /// </summary>
    public abstract class FileDialogX : CommonDialogX
    {
        #region Events

        /// <summary>
        /// Occurs when the user accepts the selected file name.
        /// </summary>
        public event System.ComponentModel.CancelEventHandler FileOk;

        #endregion

        #region Fields

        /// <summary>
        /// Default means no view command is sent to the folder view when the dialog is shown.
        /// </summary>
        FolderViewMode _defaultViewMode;

        #endregion

        #region Ctor

        protected FileDialogX(FileDialog dialog)
            : base(dialog)
        {
            // Keeps the classic common-dialog layout, whose child controls are found by the IDs in
            // ControlsID. Leaving auto-upgrade on would bring up the newer dialog instead.
            dialog.AutoUpgradeEnabled = false;
            DefaultViewMode = FolderViewMode.Default;
            // FileOk is routed through OnFileOk so that derived dialogs can set e.Cancel and keep
            // the dialog open.
            FileDialog.FileOk += new CancelEventHandler(FileDialogFileOk);
        }

        #endregion

        #region Properties

        [DefaultValue(FolderViewMode.Default)]
        public FolderViewMode DefaultViewMode
        {
            get { return _defaultViewMode; }
            set { _defaultViewMode = value; }
        }

        public bool AddExtension
        {
            get { return FileDialog.AddExtension; }
            set { FileDialog.AddExtension = value; }
        }

        [DefaultValue(false)]
        public bool CheckFileExists
        {
            get { return FileDialog.CheckFileExists; }
            set { FileDialog.CheckFileExists = value; }
        }

        [DefaultValue(true)]
        public bool CheckPathExists
        {
            get { return FileDialog.CheckPathExists; }
            set { FileDialog.CheckPathExists = value; }
        }

        [DefaultValue("")]
        public string DefaultExt
        {
            get { return FileDialog.DefaultExt; }
            set { FileDialog.DefaultExt = value; }
        }

        [DefaultValue(true)]
        public bool DereferenceLinks
        {
            get { return FileDialog.DereferenceLinks; }
            set { FileDialog.DereferenceLinks = value; }
        }

        [DefaultValue("")]
        public string FileName
        {
            get { return FileDialog.FileName; }
            set { FileDialog.FileName = value; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string[] FileNames
        {
            get { return FileDialog.FileNames; }
        }

        [DefaultValue(""), Localizable(true)]
        public string Filter
        {
            get { return FileDialog.Filter; }
            set { FileDialog.Filter = value; }
        }

        [DefaultValue(1)]
        public int FilterIndex
        {
            get { return FileDialog.FilterIndex; }
            set { FileDialog.FilterIndex = value; }
        }

        [DefaultValue("")]
        public string InitialDirectory
        {
            get { return FileDialog.InitialDirectory; }
            set { FileDialog.InitialDirectory = value; }
        }

        [DefaultValue(false)]
        public bool RestoreDirectory
        {
            get { return FileDialog.RestoreDirectory; }
            set { FileDialog.RestoreDirectory = value; }
        }

        [DefaultValue(false)]
        public bool ShowHelp
        {
            get { return FileDialog.ShowHelp; }
            set { FileDialog.ShowHelp = value; }
        }

        [DefaultValue(false)]
        public bool SupportMultiDottedExtensions
        {
            get { return FileDialog.SupportMultiDottedExtensions; }
            set { FileDialog.SupportMultiDottedExtensions = value; }
        }

        [DefaultValue(""), Localizable(true)]
        public string Title
        {
            get { return FileDialog.Title; }
            set { FileDialog.Title = value; }
        }

        [DefaultValue(true)]
        public bool ValidateNames
        {
            get { return FileDialog.ValidateNames; }
            set { FileDialog.ValidateNames = value; }
        }

        [Browsable(false)]
        public int LabelColumnLeft
        {
            // The column helpers let extension panels line up with the native controls. Each falls
            // back to a fixed pixel value while the matching native control has not been captured,
            // for example before the dialog is shown.
            get { return NativeFileDialog.ListView != null ? NativeFileDialog.ListView.Left : 5; }
        }

        [Browsable(false)]
        public int LabelColumnWidth
        {
            get { return NativeFileDialog.FilenameLabel != null ? NativeFileDialog.FilenameLabel.Width : 115; }
        }

        [Browsable(false)]
        public int ControlColumnLeft
        {
            get { return NativeFileDialog.FilenameCombo != null ? NativeFileDialog.FilenameCombo.Left : 126; }
        }

        [Browsable(false)]
        public int ControlColumnWidth
        {
            get { return NativeFileDialog.FilenameCombo != null ? NativeFileDialog.FilenameCombo.Width : 200; }
        }

        protected FileDialog FileDialog
        {
            // The cast holds because the only constructor takes a FileDialog.
            get { return (FileDialog)CommonDialog; }
        }

        protected NativeFileDialogClass NativeFileDialog
        {
            get { return (NativeFileDialogClass)NativCommonDialog; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Wraps the dialog handle in the file-dialog subclass, which captures child controls and
        /// resizes the window for the extension.
        /// </summary>
        protected override NativeCommonDialog CreateNativeDialogCore(IntPtr hwnd)
        {
            return new NativeFileDialogClass(hwnd, this);
        }

        /// <summary>
        /// Virtual so that a derived dialog can veto acceptance. If e.Cancel is left true, the
        /// native dialog stays open and the event is not raised.
        /// </summary>
        protected virtual void OnFileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            EventsHelper.Raise(FileOk, sender, e);
        }

        void FileDialogFileOk(object sender, CancelEventArgs e)
        {
            OnFileOk(sender, e);
        }

        #endregion

        #region NativeFileDialogClass

        /// <summary>
        /// Control IDs, as returned by GetDlgCtrlID, for the children of the classic file dialog.
        /// Children with any other ID are ignored during enumeration.
        /// </summary>
        public enum ControlsID
        {
            OpenButton = 0x0001,
            CancelButton = 0x0002,
            HelpButton = 0x040e,
            /// <summary>
            /// Contains the browser tool buttons
            /// </summary>
            ToolBar = 0x0440,
            /// <summary>
            /// The file type label
            /// </summary>
            FileTypeLabel = 0x0441,
            /// <summary>
            /// The file name label
            /// </summary>
            FileNameLabel = 0x0442,
            /// <summary>
            /// The "look in" label
            /// </summary>
            LookInLabel = 0x0443,
            /// <summary>
            /// Root Control that contains sub child controls
            /// </summary>
            DefaultView = 0x0461,


            LeftToolBar = 0x04a0,
            FileNameCombo = 0x047c,
            FileTypeCombo = 0x0470,
            FolderCombo = 0x0471,
            ReadOnlyCheckBox = 0x0410,
            ResizeScrollBar = -1,
        }
        /// <summary>
        /// Native file IO dialog
        /// </summary>
        protected class NativeFileDialogClass : NativeCommonDialog
        {
            #region Fields
            /// <summary>
            /// Changes only the size, so the x/y arguments are ignored. The window is not
            /// activated, the owner's z-order is left alone, and erasing is deferred.
            /// </summary>
            private const SetWindowPosFlags ResizeFlags = SetWindowPosFlags.AsynchronousWindowPosition |
                                                           SetWindowPosFlags.DeferErase |
                                                           SetWindowPosFlags.DoNotChangeOwnerZOrder |
                                                           SetWindowPosFlags.DoNotActivate |
                                                           SetWindowPosFlags.IgnoreMove;

            /// <summary>
            /// Hides the dialog without moving, resizing or activating it.
            /// </summary>
            private const SetWindowPosFlags HideFlags = SetWindowPosFlags.DoNotChangeOwnerZOrder |
                                                        SetWindowPosFlags.HideWindow |
                                                        SetWindowPosFlags.DoNotActivate |
                                                        SetWindowPosFlags.IgnoreMove |
                                                        SetWindowPosFlags.IgnoreResize;
            private FileDialogX _parent;
            /// <summary>
            /// The window size Windows asked for before the extension width or height was added.
            /// </summary>
            private Size _originalSize;
            public NativeWindow2 ResizeScrollBar;
            public NativeWindow2 ListView;
            public NativeWindow2 FoldersCombo;
            public NativeWindow2 ToolBar;
            public NativeWindow2 FilenameCombo;
            public NativeWindow2 ExtensionsCombo;
            public NativeWindow2 OpenButton;
            public NativeWindow2 CancelButton;
            public NativeWindow2 HelpButton;
            public NativeWindow2 ToolbarFolders;
            public NativeWindow2 FilenameLabel;
            public NativeWindow2 FileTypeLabel;
            public NativeWindow2 ReadonlyCheckBox;
            /// <summary>
            /// Once true, WM_WINDOWPOSCHANGING no longer enlarges the window, so the extension size
            /// is added only before the first show.
            /// </summary>
            private bool _initializated;
            /// <summary>
            /// Set when closing starts, so that the closing resize is not enlarged again.
            /// </summary>
            private bool _isClosing;
            private RECT _dialogWindowRect;
            //Первоначальные размеры окна
            private RECT _openDialogClientRect;
            #endregion

            #region Ctor
            public NativeFileDialogClass(IntPtr handle, FileDialogX parent)
                : base(handle)
            {
                _parent = parent;
            }
            #endregion

            #region Methods
            /// <summary>
            /// EnumChildWindows also visits grandchildren, so controls nested inside the folder
            /// view are reached too. The callback runs once for each window.
            /// </summary>
            private void PopulateWindowsHandlers()
            {
                // http://msdn.microsoft.com/en-us/library/windows/desktop/ms635494(v=vs.85).aspx
                // Регистриуем обработчики событий для всех дочерних элементов управления 
                Native.EnumChildWindows(DialogHandle, OpenFileDialogEnumWindowCallBack, 0);
            }

            /// <summary>
            /// An application-defined callback function used with the 
            /// <see cref="http://msdn.microsoft.com/en-us/library/windows/desktop/ms633494(v=vs.85).aspx"/> function.
            /// It receives child window handles.
            /// </summary>
            /// <see cref="http://msdn.microsoft.com/en-us/library/windows/desktop/ms633498(v=vs.85).aspx"/>
            private bool OpenFileDialogEnumWindowCallBack(IntPtr hwnd, int lParam)
            {
                // Holds the window class name. Names longer than the capacity are truncated, which
                // only matters for the FileNameCombo check.
                StringBuilder sb = new StringBuilder(256);
                Native.GetClassName(hwnd, sb, sb.Capacity);
                var ctrlid = Native.GetDlgCtrlID(hwnd);
                switch ((ControlsID)ctrlid)
                {
                    case ControlsID.ResizeScrollBar:
                        ResizeScrollBar = new NativeWindow2();
                        ResizeScrollBar.AssignHandle(hwnd);
                        break;
                    case ControlsID.DefaultView:
                        ListView = new NativeWindow2();
                        ListView.AssignHandle(hwnd);
                        // The FolderViewMode value is sent as the WM_COMMAND ID to the folder
                        // view. With Default, the native default view is kept.
                        if (_parent.DefaultViewMode != FolderViewMode.Default)
                            Native.SendMessage(ListView.Handle, (int)WindowMessage.WM_COMMAND, (int)_parent.DefaultViewMode, 0);
                        break;
                    case ControlsID.FolderCombo:
                        FoldersCombo = new NativeWindow2();
                        FoldersCombo.AssignHandle(hwnd);
                        break;
                    case ControlsID.FileTypeCombo:
                        ExtensionsCombo = new NativeWindow2();
                        ExtensionsCombo.AssignHandle(hwnd);
                        break;
                    case ControlsID.ToolBar:
                        ToolBar = new NativeWindow2();
                        ToolBar.AssignHandle(hwnd);
                        break;
                    case ControlsID.OpenButton:
                        OpenButton = new NativeWindow2();
                        OpenButton.AssignHandle(hwnd);
                        break;
                    case ControlsID.CancelButton:
                        CancelButton = new NativeWindow2();
                        CancelButton.AssignHandle(hwnd);
                        break;
                    case ControlsID.HelpButton:
                        HelpButton = new NativeWindow2();
                        HelpButton.AssignHandle(hwnd);
                        break;
                    case ControlsID.ReadOnlyCheckBox:
                        ReadonlyCheckBox = new NativeWindow2();
                        ReadonlyCheckBox.AssignHandle(hwnd);
                        break;
                    case ControlsID.FileNameLabel:
                        FilenameLabel = new NativeWindow2();
                        FilenameLabel.AssignHandle(hwnd);
                        break;
                    case ControlsID.FileTypeLabel:
                        FileTypeLabel = new NativeWindow2();
                        FileTypeLabel.AssignHandle(hwnd);
                        break;
                    case ControlsID.FileNameCombo:
                        // Only a ComboBoxEx32 window with this ID is taken as the file-name box.
                        // The class name is compared case-insensitively, and other windows sharing
                        // the ID are skipped.
                        if (sb.ToString().ToLower() == "comboboxex32")
                        {
                            FilenameCombo = new NativeWindow2();
                            FilenameCombo.AssignHandle(hwnd);
                        }
                        break;
                    case ControlsID.LeftToolBar:
                        ToolbarFolders = new NativeWindow2();
                        ToolbarFolders.AssignHandle(hwnd);
                        break;
                }
                // Returning true continues the enumeration through every child.
                return true;
            }

            /// <summary>
            /// Runs when the dialog is shown. The client and window rectangles are read first, so
            /// they reflect the size that was already enlarged for the extension.
            /// </summary>
            private void InitControls()
            {
                _initializated = true;
                // Получаем размеры формы содержащей диалоговое окно
                Native.GetClientRect(DialogHandle, ref _openDialogClientRect);
                Native.GetWindowRect(DialogHandle, ref _dialogWindowRect);
                PopulateWindowsHandlers(); // Регестрируем обработчики событий для дочерних элементов управления и ListView

                // Change Owner  
                if (_parent.DialogExtension != null)
                {
                    switch (_parent.DialogExtensionSide)
                    {
                        case DialogExtensionLocation.Right:
                            // The window was already widened by the extension width, so the panel
                            // fills the added strip. Example: client width 600 and extension width
                            // 150 give x = 450.
                            _parent.DialogExtension.Location = new System.Drawing.Point(
                                _openDialogClientRect.Width - _parent.DialogExtension.Width, 0);
                            break;

                        case DialogExtensionLocation.Bottom:
                            // Same as Right, but vertical. Example: client height 500 and
                            // extension height 120 give y = 380.
                            _parent.DialogExtension.Location = new System.Drawing.Point(0,
                                _openDialogClientRect.Height - _parent.DialogExtension.Height);
                            break;

                        // The panel keeps whatever location it already has.
                        case DialogExtensionLocation.None:
                            break;
                    }

                    // Making the panel a child of the native dialog lets it move with the dialog
                    // and be clipped by it.
                    Native.SetParent(_parent.DialogExtension.Handle, DialogHandle);
                    // HWND_BOTTOM places the panel beneath the native controls. Its position, size
                    // and activation are left unchanged.
                    Native.SetWindowPos(_parent.DialogExtension.Handle, (IntPtr)1 /* HWND_BOTTOM */, 0, 0, 0, 0,
                                                SetWindowPosFlags.DoNotActivate | SetWindowPosFlags.IgnoreMove |
                                                SetWindowPosFlags.IgnoreResize);
                }
            }
            /// <summary>
            /// <see cref="http://msdn.microsoft.com/en-us/library/windows/desktop/ms633522(v=vs.85).aspx"/>
            /// </summary>
            protected override void WndProc(ref Message m)
            {
                // Scratch rectangle for reading the dialog's client area in the cases below.
                RECT extensionsRectangle = new RECT();
                switch ((WindowMessage)m.Msg)
                {
                    case WindowMessage.WM_SHOWWINDOW:
                        _initializated = true;
                        InitControls();
                        break;

                    // Keeps the panel matching the dialog's client edge while the user drags.
                    // SetWindowPos is called only when the panel's size actually differs.
                    case WindowMessage.WM_SIZING:
                        if (_parent.DialogExtension != null)
                        {
                            // Change Owner size
                            Native.GetClientRect(DialogHandle, ref extensionsRectangle);
                            switch (_parent.DialogExtensionSide)
                            {
                                case DialogExtensionLocation.Right:
                                    if (extensionsRectangle.Height != _parent.DialogExtension.Height)
                                        Native.SetWindowPos(_parent.DialogExtension.Handle, (IntPtr)1 /* HWND_BOTTOM */, extensionsRectangle.Width, 0,
                                        _parent.DialogExtension.Width, extensionsRectangle.Height, ResizeFlags);
                                    break;
                                case DialogExtensionLocation.Bottom:
                                    if (extensionsRectangle.Width != _parent.DialogExtension.Width)
                                        Native.SetWindowPos(_parent.DialogExtension.Handle, (IntPtr)1 /* HWND_BOTTOM */, 0, extensionsRectangle.Height,
                                            extensionsRectangle.Width, _parent.DialogExtension.Height, ResizeFlags);
                                    break;
                                case DialogExtensionLocation.None:
                                    if (extensionsRectangle.Width != _parent.DialogExtension.Width ||
                                        extensionsRectangle.Height != _parent.DialogExtension.Height)
                                        Native.SetWindowPos(_parent.DialogExtension.Handle, (IntPtr)1 /* HWND_BOTTOM */,
                                            extensionsRectangle.Width, extensionsRectangle.Height,
                                            extensionsRectangle.Width, extensionsRectangle.Height, ResizeFlags);
                                    break;
                                default:
                                    // Any other side value is treated as a programming error.
                                    throw new InvalidOperationException();
                            }
                        }
                        break;
                    // Before the first show, every resize that carries a size is enlarged by the
                    // extension, so the native controls keep their original space. Example: cx 560
                    // plus a 200-wide panel becomes 760.
                    case WindowMessage.WM_WINDOWPOSCHANGING:
                        if (!_isClosing && _parent.DialogExtension != null)
                        {
                            if (!_initializated)
                            {
                                Native.WINDOWPOS wpos = (Native.WINDOWPOS)Marshal.PtrToStructure(m.LParam, typeof(Native.WINDOWPOS));
                                // A zero flags value or SWP_NOSIZE means no size is being applied,
                                // so nothing is added.
                                if (wpos.flags != 0 && (wpos.flags & Native.SWP_NOSIZE) == 0)
                                {
                                    _originalSize = new Size(wpos.cx, wpos.cy); // увеличиваем размер окна в зависимости от заданной стороны вывода дополнительного окна
                                    switch (_parent.DialogExtensionSide)
                                    {
                                        case DialogExtensionLocation.Right:
                                            wpos.cx += _parent.DialogExtension.Width;
                                            // The edited WINDOWPOS must be written back into
                                            // lParam, or Windows would use the unenlarged size.
                                            Marshal.StructureToPtr(wpos, m.LParam, true);
                                            //Растягиваем дополнительный контрол по высоте контола
                                            Native.GetClientRect(DialogHandle, ref extensionsRectangle);
                                            // The panel is only ever grown to the client height,
                                            // never shrunk.
                                            if (_parent.DialogExtension.Height < extensionsRectangle.Height)
                                                _parent.DialogExtension.Height = extensionsRectangle.Height;
                                            break;
                                        case DialogExtensionLocation.Bottom:
                                            wpos.cy += _parent.DialogExtension.Height;
                                            Marshal.StructureToPtr(wpos, m.LParam, true);
                                            //Растягиваем дополнительный контрол по ширине
                                            Native.GetClientRect(DialogHandle, ref extensionsRectangle);
                                            // The panel is only ever grown to the client width,
                                            // never shrunk.
                                            if (_parent.DialogExtension.Width < extensionsRectangle.Width)
                                                _parent.DialogExtension.Width = extensionsRectangle.Width;
                                            break;

                                        case DialogExtensionLocation.None:
                                            wpos.cx += _parent.DialogExtension.Width;
                                            wpos.cy += _parent.DialogExtension.Height;
                                            Marshal.StructureToPtr(wpos, m.LParam, true);
                                            Native.GetClientRect(DialogHandle, ref extensionsRectangle);
                                            if (_parent.DialogExtension.Width < extensionsRectangle.Width)
                                                _parent.DialogExtension.Width = extensionsRectangle.Width;
                                            if (_parent.DialogExtension.Height < extensionsRectangle.Height)
                                                _parent.DialogExtension.Height = extensionsRectangle.Height;
                                            break;
                                        default:
                                            throw new InvalidOperationException();
                                    }
                                }
                            }
                        }
                        break;
                    case WindowMessage.WM_IME_NOTIFY:
                        // A wParam of 1 is treated as the start of closing. After this point,
                        // window-position changes are left alone.
                        if (m.WParam == (IntPtr)1)
                        {
                            _isClosing = true;
                            Native.SetWindowPos(DialogHandle, IntPtr.Zero, 0, 0, 0, 0, HideFlags);
                            //Так как эффекты анимации главного окна влияет на диалоговое окно, то размеры окна могут немного измениться
                            Native.GetWindowRect(DialogHandle, ref _dialogWindowRect);
                            Native.SetWindowPos(DialogHandle, IntPtr.Zero, _dialogWindowRect.Left, _dialogWindowRect.Top, _originalSize.Width, _originalSize.Height, SetWindowPosFlags.DoNotActivate | SetWindowPosFlags.IgnoreMove);
                        }
                        break;
                }
                // The default handling always runs afterwards, so it sees any WINDOWPOS edited
                // above, and the base class can still theme and raise Resize.
                base.WndProc(ref m);
            }
            #endregion

        }
        #endregion
    }

    /// <summary>
    /// Subclasses a common dialog to paint its background from a DotNetBar colour table. It owns
    /// the GDI background brush until Dispose is called.
    /// </summary>
    public abstract class NativeCommonDialog : NativeWindow2, IDisposable
    {
        private readonly Office2007Renderer Renderer;
        private IntPtr _dialogHandle;
        private eStyle _style;
        private Color _backColor = Color.Empty;
        private IntPtr _backColorBrush;

        public event EventHandler Resize;
        public eStyle Style
        {
            get { return _style; }
            set
            {
                if (_style != value)
                {
                    _style = value;
                    // The colour table is replaced only when the style actually changes.
                    Renderer.ColorTable = GetColorTableStyle(_style);
                }
            }
        }
        public Color BackColor
        {
            get
            {
                // An Empty colour means the form background of the current colour table is used.
                return _backColor != Color.Empty ? _backColor : Renderer.ColorTable.Form.BackColor;
            }
            set
            {
                if (_backColor != value)
                {
                    _backColor = value;
                    if (_backColor != Color.Empty)
                    {
                        // The previous brush is deleted before a new one is created, so that the
                        // GDI handle is not leaked.
                        if (_backColorBrush != IntPtr.Zero)
                            Native.DeleteObject(_backColorBrush);
                        _backColorBrush = Native.CreateSolidBrush(BackColor);
                    }
                    else if (_backColorBrush != IntPtr.Zero)
                    {
                        Native.DeleteObject(_backColorBrush);
                        _backColorBrush = IntPtr.Zero;
                    }
                }
            }
        }

        /// <summary>
        /// AssignHandle hooks the window immediately, so every later message passes through
        /// WndProc.
        /// </summary>
        protected NativeCommonDialog(IntPtr dialogHandle)
        {
            _dialogHandle = dialogHandle;
            Renderer = new Office2007Renderer();
            AssignHandle(dialogHandle);
        }

        protected IntPtr DialogHandle
        {
            get { return _dialogHandle; }
            set { _dialogHandle = value; }
        }

        /// <summary>
        /// Frees the background brush and unhooks the dialog window.
        /// </summary>
        public virtual void Dispose()
        {
            if (_backColorBrush != IntPtr.Zero)
                Native.DeleteObject(_backColorBrush);
            ReleaseHandle();
        }

        protected override void WndProc(ref Message m)
        {
            var msg = (WindowMessage)m.Msg;
            switch (msg)
            {
                // Returning a brush handle in m.Result makes Windows paint the control or dialog
                // background with it. SetBkColor on the HDC in wParam matches the text background
                // to it. The brush is created lazily on first use and then reused.
                case WindowMessage.WM_CTLCOLORBTN:
                case WindowMessage.WM_CTLCOLORDLG:
                case WindowMessage.WM_CTLCOLORSCROLLBAR:
                case WindowMessage.WM_CTLCOLORSTATIC:
                    if (_backColorBrush == IntPtr.Zero)
                        _backColorBrush = Native.CreateSolidBrush(BackColor);

                    Native.SetBkColor(m.WParam, BackColor);
                    m.Result = _backColorBrush;
                    break;

                case WindowMessage.WM_NCPAINT:
                    base.WndProc(ref m);
                    break;

                case WindowMessage.WM_PARENTNOTIFY:
                    Native.SetBkColor(m.WParam, BackColor);
                    break;

                // The derived class has already resized the extension by the time Resize is
                // raised, and the default sizing runs after that.
                case WindowMessage.WM_SIZING:
                    OnResize();
                    base.WndProc(ref m);
                    break;

                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        /// <summary>
        /// Raises the Resize event.
        /// </summary>
        protected void OnResize()
        {
            EventsHelper.Raise(Resize, this, EventArgs.Empty);
        }


        /// <summary>
        /// Maps a style to its DotNetBar colour table. Any unlisted style throws instead of falling
        /// back to a default.
        /// </summary>
        protected static Office2007ColorTable GetColorTableStyle(eStyle style)
        {
            switch (style)
            {
                case eStyle.Office2007Blue:
                    return new Office2007ColorTable(eOffice2007ColorScheme.Blue);
                case eStyle.Office2007Black:
                    return new Office2007ColorTable(eOffice2007ColorScheme.Black);
                case eStyle.Office2007Silver:
                    return new Office2007ColorTable(eOffice2007ColorScheme.Silver);
                case eStyle.Office2007VistaGlass:
                    return new Office2007ColorTable(eOffice2007ColorScheme.VistaGlass);
                case eStyle.Office2010Silver:
                    return new Office2010ColorTable(eOffice2010ColorScheme.Silver);
                case eStyle.Office2010Blue:
                    return new Office2010ColorTable(eOffice2010ColorScheme.Blue);
                case eStyle.Office2010Black:
                    return new Office2010ColorTable(eOffice2010ColorScheme.Black);
                case eStyle.Windows7Blue:
                    return new Windows7ColorTable();
                default:
                    throw new InvalidOperationException("Unknown eStyle");

            }
        }
    }
}
