// Stand-in for DevComponents DotNetBar (not served here): the enumerations part 004 names.
using System;

namespace DevComponents.DotNetBar
{
	/// <summary>
	/// Holds only two styles, while DotNetBar's enumeration lists more.
	/// </summary>
	public enum eDotNetBarStyle { Office2007, StyleManagerControlled }

	public enum eColorSchemePart
	{
		None,
		PanelBackground, PanelBackground2, PanelBorder, PanelText,
		ItemHotBackground, ItemHotBackground2, ItemHotBorder, ItemHotText,
		ItemPressedBackground, ItemPressedBackground2, ItemPressedBorder, ItemPressedText,
		ItemCheckedBackground, ItemCheckedBackground2, ItemCheckedBorder, ItemCheckedText,
		NavigationPaneGradientBackground, NavigationPaneGradientBackground2, NavigationPaneForeColor,
		NavigationPanePanelGradientBackground, NavigationPanePanelGradientBackground2, NavigationPanePanelForeColor,
		BarDockedBorder
	}

	public enum eBorderType { None, SingleLine, RaisedInner }

	[Flags]
	public enum eBorderSide { None = 0, Left = 1, Right = 2, Top = 4, Bottom = 8, All = 15 }

	public enum eButtonColor { OrangeWithBackground, BlueOrb }

	public enum eHorizontalItemsAlignment { Left, Center, Right }

	public enum eOrientation { Horizontal, Vertical }

	public enum eButtonStyle { Default, ImageAndText }

	public enum eItemAlignment { Near, Far }

	public enum eGrabHandleStyle { None, Office2007StatusSizingGrip }

	public enum eTitleButtonAlignment { Near, Far }

	public enum eCornerType { Square, Rounded }

	public enum eStyle
	{
		Office2007Blue, Office2007Black, Office2007Silver, Office2007VistaGlass,
		Office2010Silver, Office2010Blue, Office2010Black, Windows7Blue
	}
}

namespace DevComponents.DotNetBar.SuperGrid
{
	// Part 004 imports this namespace without using a type from it.
	internal static class NamespaceHolder { }
}
