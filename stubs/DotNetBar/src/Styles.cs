// Stand-in for DevComponents DotNetBar (not served here): the style holders part 004 sets,
// plain holders of colours that PanelEx and the item controls paint with.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DevComponents.DotNetBar
{
	/// <summary>A colour given directly or through a part of the colour scheme.</summary>
	public class ColorEx
	{
		private Color _color = Color.Empty;
		private eColorSchemePart _part;
		internal ItemStyle Owner;

		public Color Color
		{
			get { return _color; }
			set { _color = value; Owner?.OnChanged(); }
		}

		public eColorSchemePart ColorSchemePart
		{
			get { return _part; }
			set { _part = value; Owner?.OnChanged(); }
		}

		/// <summary>The colour to paint with; Empty when neither a colour nor a part is set.</summary>
		public Color GetColor(ColorScheme scheme)
		{
			return _part != eColorSchemePart.None ? scheme.GetColor(_part) : _color;
		}
	}

	public class ItemStyle : ICloneable
	{
		private StringAlignment _alignment = StringAlignment.Near;
		private eBorderType _border;
		private eBorderSide _borderSide = eBorderSide.All;
		private int _gradientAngle, _marginLeft, _marginRight;

		public ItemStyle()
		{
			BackColor1 = new ColorEx { Owner = this };
			BackColor2 = new ColorEx { Owner = this };
			BorderColor = new ColorEx { Owner = this };
			ForeColor = new ColorEx { Owner = this };
		}

		internal event EventHandler Changed;

		public ColorEx BackColor1 { get; private set; }
		public ColorEx BackColor2 { get; private set; }
		public ColorEx BorderColor { get; private set; }
		public ColorEx ForeColor { get; private set; }
		public StringAlignment Alignment { get { return _alignment; } set { _alignment = value; OnChanged(); } }
		public eBorderType Border { get { return _border; } set { _border = value; OnChanged(); } }
		public eBorderSide BorderSide { get { return _borderSide; } set { _borderSide = value; OnChanged(); } }
		public int GradientAngle { get { return _gradientAngle; } set { _gradientAngle = value; OnChanged(); } }
		public int MarginLeft { get { return _marginLeft; } set { _marginLeft = value; OnChanged(); } }
		public int MarginRight { get { return _marginRight; } set { _marginRight = value; OnChanged(); } }

		internal void OnChanged()
		{
			Changed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>A copy of every value, with no change listener attached.</summary>
		public object Clone()
		{
			var copy = new ItemStyle {
				_alignment = _alignment, _border = _border, _borderSide = _borderSide,
				_gradientAngle = _gradientAngle, _marginLeft = _marginLeft, _marginRight = _marginRight
			};
			CopyColor(BackColor1, copy.BackColor1);
			CopyColor(BackColor2, copy.BackColor2);
			CopyColor(BorderColor, copy.BorderColor);
			CopyColor(ForeColor, copy.ForeColor);
			return copy;
		}

		private static void CopyColor(ColorEx from, ColorEx to)
		{
			to.Color = from.Color;
			to.ColorSchemePart = from.ColorSchemePart;
		}
	}

	/// <summary>Background and border colours of an element such as a check box or a ribbon bar.</summary>
	public class ElementStyle
	{
		/// <summary>
		/// Class and CornerType are only stored and nothing here draws with them. In DotNetBar,
		/// Class names a predefined style to take the look from, and CornerType rounds the corners.
		/// </summary>
		public string Class { get; set; } = "";
		public eCornerType CornerType { get; set; }
		public Color BackColor { get; set; } = Color.Empty;
		public Color BackColor2 { get; set; } = Color.Empty;
		public Color BorderColor { get; set; } = Color.Empty;
	}

	/// <summary>The Office 2007 (blue) colours that the colour scheme parts stand for.</summary>
	public class ColorScheme
	{
		private readonly Dictionary<eColorSchemePart, Color> _colors = new Dictionary<eColorSchemePart, Color> {
			{ eColorSchemePart.PanelBackground, Color.FromArgb(227, 239, 255) },
			{ eColorSchemePart.PanelBackground2, Color.FromArgb(175, 210, 255) },
			{ eColorSchemePart.PanelBorder, Color.FromArgb(101, 147, 207) },
			{ eColorSchemePart.PanelText, Color.FromArgb(21, 66, 139) },
			{ eColorSchemePart.ItemHotBackground, Color.FromArgb(255, 244, 204) },
			{ eColorSchemePart.ItemHotBackground2, Color.FromArgb(255, 214, 154) },
			{ eColorSchemePart.ItemHotBorder, Color.FromArgb(255, 189, 105) },
			{ eColorSchemePart.ItemHotText, Color.Black },
			{ eColorSchemePart.ItemPressedBackground, Color.FromArgb(251, 140, 60) },
			{ eColorSchemePart.ItemPressedBackground2, Color.FromArgb(255, 184, 94) },
			{ eColorSchemePart.ItemPressedBorder, Color.FromArgb(142, 129, 101) },
			{ eColorSchemePart.ItemPressedText, Color.Black },
			{ eColorSchemePart.ItemCheckedBackground, Color.FromArgb(255, 217, 170) },
			{ eColorSchemePart.ItemCheckedBackground2, Color.FromArgb(255, 187, 110) },
			{ eColorSchemePart.ItemCheckedBorder, Color.FromArgb(251, 140, 60) },
			{ eColorSchemePart.ItemCheckedText, Color.Black },
			{ eColorSchemePart.NavigationPaneGradientBackground, Color.FromArgb(227, 239, 255) },
			{ eColorSchemePart.NavigationPaneGradientBackground2, Color.FromArgb(175, 210, 255) },
			{ eColorSchemePart.NavigationPaneForeColor, Color.FromArgb(21, 66, 139) },
			{ eColorSchemePart.NavigationPanePanelGradientBackground, Color.White },
			{ eColorSchemePart.NavigationPanePanelGradientBackground2, Color.FromArgb(227, 239, 255) },
			{ eColorSchemePart.NavigationPanePanelForeColor, Color.FromArgb(21, 66, 139) },
			{ eColorSchemePart.BarDockedBorder, Color.FromArgb(101, 147, 207) },
		};

		public int DockSiteBackColorGradientAngle { get; set; } = 90;
		public Color ItemDesignTimeBorder { get; set; } = Color.Black;

		public Color GetColor(eColorSchemePart part)
		{
			Color color;
			return _colors.TryGetValue(part, out color) ? color : Color.Empty;
		}
	}
}
