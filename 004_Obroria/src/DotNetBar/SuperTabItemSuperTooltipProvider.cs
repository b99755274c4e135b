using System;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar;

namespace Obroria.DotNetBar
{
	/// <summary>
	/// Raises DisplayTooltip or HideTooltip for a tab on request, so a SuperTooltip shows the
	/// tab's tooltip by the tab's bounds on the screen. The tab version of
	/// Controls.SuperTooltipProvider.
	/// </summary>
	internal class SuperTabItemSuperTooltipProvider : ISuperTooltipInfoProvider
	{
		private readonly SuperTabItem2 _tab;

		public SuperTabItemSuperTooltipProvider(SuperTabItem2 tab)
		{
			_tab = tab;
		}

		public event EventHandler DisplayTooltip;
		public event EventHandler HideTooltip;

		/// <summary>
		/// The tab's bounds in screen coordinates, read at each call so that a moved tab is
		/// followed; a tab not shown in a strip gives its own bounds.
		/// </summary>
		public Rectangle ComponentRectangle
		{
			get
			{
				Control strip = _tab.ContainerControl;
				return strip != null ? strip.RectangleToScreen(_tab.DisplayRectangle) : _tab.DisplayRectangle;
			}
		}

		public void Show()
		{
			EventsHelper.Raise(DisplayTooltip, this, EventArgs.Empty);
		}

		public void Hide()
		{
			EventsHelper.Raise(HideTooltip, this, EventArgs.Empty);
		}
	}
}
