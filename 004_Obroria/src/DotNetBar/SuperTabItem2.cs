/*
 * Extends a tab item with a SuperTooltipInfo, raising TooltipInfoChanged only when a different
 * value is assigned. The tooltip provider is built for this item on the first read of
 * TooltipProvider and then reused for later reads.
 */
using Obroria.DotNetBar.Resources;
using System;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.SuperGrid;
using System.Windows.Forms;

namespace Obroria.DotNetBar
{
	public class SuperTabItem2 : SuperTabItem
	{
		private SuperTooltipInfo _superTooltipInfo;
		private SuperTabItemSuperTooltipProvider _superTooltipProvider;

		public event EventHandler TooltipInfoChanged;


		public SuperTooltipInfo TooltipInfo
		{
			get { return _superTooltipInfo; }
			set
			{
				// Assigning the value already held raises no event.
				if (_superTooltipInfo != value)
				{
					_superTooltipInfo = value;
					OnTooltipInfoChanged();
				}
			}
		}

		internal SuperTabItemSuperTooltipProvider TooltipProvider
		{
			get
			{
				// Created on demand, so tabs whose provider is never read never build one.
				if (_superTooltipProvider == null)
					_superTooltipProvider = new SuperTabItemSuperTooltipProvider(this);
				return _superTooltipProvider;
			}
		}

		protected virtual void OnTooltipInfoChanged()
		{
			TooltipInfoChanged.Raise(this, EventArgs.Empty);
		}
	}
}
