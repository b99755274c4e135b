using DevComponents.DotNetBar;
using System.ComponentModel;
using System.Drawing;

namespace Obroria.DotNetBar
{
	public class FixedSizeItemContainer : ItemContainer
	{
        public FixedSizeItemContainer()
        {
            HorizontalItemAlignment = eHorizontalItemsAlignment.Center;
        }

        protected override void OnExternalSizeChange()
        {
            // Sets MinimumSize once, to the current size plus 3 pixels of height. Later calls
            // leave it alone because it is no longer empty.
            if (MinimumSize == Size.Empty)
                MinimumSize = new Size(Size.Width, Size.Height + 3);
            base.OnExternalSizeChange();
            if (MinimumSize == Size.Empty)
                MinimumSize = new Size(Size.Width, Size.Height + 3);
        }

		[DefaultValue(eHorizontalItemsAlignment.Center)]
		public override eHorizontalItemsAlignment HorizontalItemAlignment
		{
			get {
                return base.HorizontalItemAlignment;
            }
			set {
                base.HorizontalItemAlignment = value;
            }
		}
    }
}
