using System;
using System.ComponentModel;
using DevComponents.DotNetBar;
using System.Drawing;
using System.Windows.Forms;

namespace Obroria.DotNetBar.Controls
{
	/// <summary>
	/// Raises DisplayTooltip or HideTooltip on request, so an owner can show a super tooltip for
	/// any rectangle.
	/// </summary>
	public class SuperTooltipProvider : Component, ISuperTooltipInfoProvider
	{
		private Container components = null;
		
		public SuperTooltipProvider(Control parent)
		{
			this.InitializeComponent();
			// The parent's bounds are copied once here; later moves of the parent are not tracked.
			ComponentRectangle = parent.Bounds;
		}
		
		public event EventHandler DisplayTooltip;
		public event EventHandler HideTooltip;
		
		public Rectangle ComponentRectangle { get; private set; }
		
		public void Show()
		{
			if (DisplayTooltip != null)
				DisplayTooltip(this, new EventArgs());
		}
		
		public void Show(Rectangle componentRectangle)
		{
			// Stored before raising the event so that handlers read the new rectangle.
			ComponentRectangle = componentRectangle;
			if (DisplayTooltip != null)
				DisplayTooltip(this, new EventArgs());
		}

		public void Hide()
		{
			if (HideTooltip != null)
				HideTooltip(this, new EventArgs());
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
