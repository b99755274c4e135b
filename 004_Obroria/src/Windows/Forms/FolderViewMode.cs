using System.Runtime.InteropServices;

namespace Obroria.Windows.Forms
{
    /// <summary>
    ///设置或获取当前文件夹的显示模式，可修改的取"切换标志"的值。
    /// </summary>
    /// <see cref="http://www.codeproject.com/KB/cs/foldersetting.aspx"/>
    /// <see cref="http://msdn.microsoft.com/en-us/library/bb761190(VS.85).aspx#flags_being_modified"/>
    /// <see cref="http://msdn.microsoft.com/en-us/library/windows/desktop/bb773227(v=vs.85).aspx#"/>
    [ComVisible(false)]
    public enum FolderViewMode
    {
        /// <summary>
        /// 取消显示模式之前设置的值，用还原为默认值。新的默认值是：<see cref="Details"/>。
        /// </summary>
        Default = 28712,
        /// <summary>
        /// 图标模式，大图标。
        /// </summary>
        Icon,
        /// <summary>
        /// 图标模式，小图标。
        /// </summary>
        SmallIcon,
        /// <summary>
        /// 列表模式（只显示列表名），旧的默认值。
        /// </summary>
        List,
        /// <summary>
        /// 详细列表模式（除了显示文件名外其他属性也可见），是目前默认值。
        /// </summary>
        Details,
        /// <summary>
        /// 缩图图预览图标模式。
        /// </summary>
        /// <remarks>在 Vista 上文件有图像预览显示，其他文件显示缩图，在 XP 上大部分元数据文件有图像预览显示，其他文件显示元数据的几个表格，文件夹内容显示为缩图。</remarks>
        Thumbnails,
        /// <summary>
        /// Members count up from Default, so Title is 28718 and Thumbstrip 28719. Inserting or
        /// reordering members shifts every later value.
        /// </summary>
        Title,
        Thumbstrip,
    }
}
