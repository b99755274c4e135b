using System.Linq;

namespace Obroria.DotNetBar
{
    /// <summary>
    /// Defines enumeration that specifies how tabs are layout and displayed when they don't fit in tab strip.
    /// </summary>
    public enum eTabLayoutType2
    {
        /// <summary>
        /// Tab Strip automatically sizes tabs to fit into tab strip. If there are too many tabs tab strip will not display text or images within tabs.
        /// </summary>
        FitContainer=0,
        /// <summary>
        /// Tabs are not automatically sized, navigation box is displayed to allow scrolling to allow access to all tabs.
        /// </summary>
        FixedWithNavigationBox=1,
        /// <summary>
        /// Tabs automatically wraps to new line and navigation box is displayed to allow scrolling to allow access to all tabs.
        /// </summary>
        MultilineWithNavigationBox=2,
        /// <summary>
        /// Tabs automatically wraps to new line and navigation box is not displayed.
        /// </summary>
        MultilineNoNavigationBox=3,
        /// <summary>
        /// Tabs are not automatically sized. Tabs that does not fit in tab strip are accessible from list of tabs displayed in drop-down box on right-hand side of tab strip.
        /// </summary>
        FixedWithDropDownItemsBox=4
    }
}
