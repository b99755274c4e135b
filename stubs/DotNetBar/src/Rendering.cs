// Stand-in for DevComponents DotNetBar (not served here): the global renderer and its colour
// tables, plain holders of the colours part 004 reads.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar.Rendering
{
	public enum eOffice2007ColorScheme { Blue, Black, Silver, VistaGlass }

	public enum eOffice2010ColorScheme { Silver, Blue, Black }

	public static class GlobalManager
	{
		public static BaseRenderer Renderer { get; set; } = new Office2007Renderer();
	}

	public class BaseRenderer { }

	public class Office2007Renderer : BaseRenderer
	{
		private Office2007ColorTable _colorTable = new Office2007ColorTable(eOffice2007ColorScheme.Blue);

		public event EventHandler ColorTableChanged;

		public Office2007ColorTable ColorTable
		{
			get { return _colorTable; }
			set
			{
				_colorTable = value;
				ColorTableChanged?.Invoke(this, EventArgs.Empty);
			}
		}
	}

	public class Office2007ColorTable
	{
		public Office2007ColorTable(eOffice2007ColorScheme scheme)
			: this(scheme == eOffice2007ColorScheme.Black ? Color.FromArgb(83, 83, 83)
				: scheme == eOffice2007ColorScheme.Silver ? Color.FromArgb(208, 212, 221)
				: scheme == eOffice2007ColorScheme.VistaGlass ? Color.FromArgb(220, 227, 236)
				: Color.FromArgb(191, 219, 255),
				scheme == eOffice2007ColorScheme.Black ? Color.White : Color.FromArgb(21, 66, 139))
		{
		}

		/// <summary>
		/// Only the form back colour, the check box text colour and the combo box backgrounds are
		/// filled here. DotNetBar's colour table holds colours for every kind of element it draws.
		/// </summary>
		protected Office2007ColorTable(Color formBack, Color text)
		{
			Form = new FormColors { BackColor = formBack };
			CheckBoxItem = new CheckBoxColors();
			CheckBoxItem.Default.Text = text;
			ComboBox = new ComboBoxColors();
			ComboBox.Default.Background = ControlPaint.Light(formBack, 0.5f);
			ComboBox.MouseOver.Background = Color.White;
		}

		public FormColors Form { get; private set; }
		public CheckBoxColors CheckBoxItem { get; private set; }
		public ComboBoxColors ComboBox { get; private set; }

		public class FormColors { public Color BackColor { get; set; } }

		public class TextColors { public Color Text { get; set; } }

		public class CheckBoxColors { public TextColors Default { get; } = new TextColors(); }

		public class BackgroundColors { public Color Background { get; set; } }

		public class ComboBoxColors
		{
			public BackgroundColors Default { get; } = new BackgroundColors();
			public BackgroundColors MouseOver { get; } = new BackgroundColors();
		}
	}

	public class Office2010ColorTable : Office2007ColorTable
	{
		public Office2010ColorTable(eOffice2010ColorScheme scheme)
			: base(scheme == eOffice2010ColorScheme.Black ? Color.FromArgb(68, 68, 68)
				: scheme == eOffice2010ColorScheme.Blue ? Color.FromArgb(207, 221, 238)
				: Color.FromArgb(233, 237, 241),
				scheme == eOffice2010ColorScheme.Black ? Color.White : Color.FromArgb(30, 57, 91))
		{
		}
	}

	public class Windows7ColorTable : Office2007ColorTable
	{
		public Windows7ColorTable()
			: base(Color.FromArgb(223, 233, 245), Color.FromArgb(30, 57, 91))
		{
		}
	}
}
