// Stand-in for DevComponents DotNetBar (not served here): rich tooltips. A SuperTooltip shows
// the info set for a provider when the provider raises DisplayTooltip, below the provider's
// ComponentRectangle (screen coordinates), and hides it on HideTooltip.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
	public interface ISuperTooltipInfoProvider
	{
		event EventHandler DisplayTooltip;
		event EventHandler HideTooltip;
		Rectangle ComponentRectangle { get; }
	}

	public class SuperTooltipInfo
	{
		public SuperTooltipInfo()
		{
		}

		public SuperTooltipInfo(string headerText, string bodyText)
		{
			HeaderText = headerText;
			BodyText = bodyText;
		}

		public string HeaderText { get; set; }
		public string BodyText { get; set; }
	}

	public class SuperTooltip : Component
	{
		private readonly Dictionary<ISuperTooltipInfoProvider, SuperTooltipInfo> _infos = new Dictionary<ISuperTooltipInfoProvider, SuperTooltipInfo>();
		private TooltipWindow _window;

		/// <summary>The provider whose tooltip is shown, or null.</summary>
		private ISuperTooltipInfoProvider ShownProvider { get; set; }

		public void SetSuperTooltip(object provider, SuperTooltipInfo info)
		{
			// A provider that does not implement ISuperTooltipInfoProvider is ignored in this
			// stub, whereas DotNetBar's SuperTooltip also attaches tooltips to ordinary controls.
			var p = provider as ISuperTooltipInfoProvider;
			if (p == null)
				return;
			if (!_infos.ContainsKey(p)) {
				p.DisplayTooltip += ProviderDisplayTooltip;
				p.HideTooltip += ProviderHideTooltip;
			}
			if (info != null)
				_infos[p] = info;
			else
				Remove(p);
		}

		private void Remove(ISuperTooltipInfoProvider p)
		{
			p.DisplayTooltip -= ProviderDisplayTooltip;
			p.HideTooltip -= ProviderHideTooltip;
			_infos.Remove(p);
			if (ShownProvider == p)
				ProviderHideTooltip(p, EventArgs.Empty);
		}

		private void ProviderDisplayTooltip(object sender, EventArgs e)
		{
			var p = (ISuperTooltipInfoProvider)sender;
			SuperTooltipInfo info = _infos[p];
			if (_window == null || _window.IsDisposed)
				_window = new TooltipWindow();
			_window.Show(info, p.ComponentRectangle);
			ShownProvider = p;
		}

		private void ProviderHideTooltip(object sender, EventArgs e)
		{
			if (ShownProvider != sender)
				return;
			ShownProvider = null;
			if (_window != null && !_window.IsDisposed)
				_window.Hide();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				foreach (ISuperTooltipInfoProvider p in new List<ISuperTooltipInfoProvider>(_infos.Keys))
					Remove(p);
				_window?.Dispose();
			}
			base.Dispose(disposing);
		}

		private class TooltipWindow : Form
		{
			private readonly Label _label = new Label { Dock = DockStyle.Fill, Padding = new Padding(4) };

			public TooltipWindow()
			{
				FormBorderStyle = FormBorderStyle.FixedSingle;
				ControlBox = false;
				ShowInTaskbar = false;
				StartPosition = FormStartPosition.Manual;
				TopMost = true;
				BackColor = Color.FromArgb(255, 255, 225);
				Controls.Add(_label);
			}

			protected override bool ShowWithoutActivation { get { return true; } }

			public void Show(SuperTooltipInfo info, Rectangle below)
			{
				_label.Text = (info.HeaderText ?? "") + (string.IsNullOrEmpty(info.BodyText) ? "" : Environment.NewLine + info.BodyText);
				Size size = TextRenderer.MeasureText(_label.Text, _label.Font);
				ClientSize = new Size(size.Width + 12, size.Height + 10);
				Location = new Point(below.Left, below.Bottom + 2);
				Show();
			}
		}
	}
}
