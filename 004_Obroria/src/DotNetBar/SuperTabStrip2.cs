using System;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using Component = System.ComponentModel.Component;
using System.ComponentModel;

namespace Obroria.DotNetBar
{
    /// <summary>
    /// Tab strip that shows a SuperTabItem2's tooltip only after the pointer has rested on that tab
    /// for the timer interval. Leaving the strip or pressing a mouse button hides the tooltip and
    /// cancels any pending display.
    /// </summary>
    public class SuperTabStrip2 : SuperTabStrip {
        private SuperTabItem2 _lastMouseOverTab;
        private Timer _tooltipDisplayDelay;
        private SuperTooltip _superTooltip;

        public SuperTabStrip2() {
            TabItemOpen += new EventHandler<SuperTabStripTabItemOpenEventArgs>(TabStripTabItemOpen);
            TabItemClose += new EventHandler<SuperTabStripTabItemCloseEventArgs>(TabStripTabItemClose);
            MouseLeave += new EventHandler(TabStripMouseLeave);
            MouseDown += new MouseEventHandler(TabStripMouseDown);

            // Hover delay of 250 ms. It is started when the pointer moves onto a different tab.
            _tooltipDisplayDelay = new Timer() { Interval = 250 };
            _tooltipDisplayDelay.Tick += new EventHandler(TooltipDisplayDelayTick);

            _superTooltip = new SuperTooltip();
        }

        public event EventHandler ShowTooltip;

        private void TabStripTabItemOpen(object sender, SuperTabStripTabItemOpenEventArgs e) {
            SuperTabItem2 item = e.Tab as SuperTabItem2;
            if (item != null) {
                item.TooltipInfoChanged += new EventHandler(TabTooltipInfoChanged);
                item.MouseMove += new MouseEventHandler(TabMouseMove);
                item.MouseLeave += new EventHandler(TabStripMouseLeave);
                item.MouseDown += new MouseEventHandler(TabStripMouseDown);

                UpdateTooltip(item);
            }
        }

        private void TabStripTabItemClose(object sender, SuperTabStripTabItemCloseEventArgs e) {
            SuperTabItem2 item = e.Tab as SuperTabItem2;
            if (item != null) {
                item.TooltipInfoChanged -= new EventHandler(TabTooltipInfoChanged);
                item.MouseMove -= new MouseEventHandler(TabMouseMove);
                item.MouseLeave -= new EventHandler(TabStripMouseLeave);
                item.MouseDown -= new MouseEventHandler(TabStripMouseDown);

                // Forget the closed tab so that a pending timer tick cannot show the tooltip of a
                // tab that is gone.
                if (_lastMouseOverTab == item)
                    _lastMouseOverTab = null;
            }

            // After any tab closes, the tooltip component is replaced and the remaining tabs are
            // registered with it again. The finally block ensures _superTooltip never stays
            // pointing at the old instance, even if Dispose throws.
            try {
                _superTooltip.Dispose();
            }
            finally {
                _superTooltip = new SuperTooltip();
                foreach (BaseItem tab in Tabs)
                    if (tab is SuperTabItem2 && tab != e.Tab)
                        UpdateTooltip((SuperTabItem2)tab);
            }
        }

        private void TabTooltipInfoChanged(object sender, EventArgs e) {
            SuperTabItem2 item = sender as SuperTabItem2;
            if (item != null) {
                UpdateTooltip(item);
            }
        }

        private void UpdateTooltip(SuperTabItem2 tab) {
            if (tab.TooltipInfo != null)
                _superTooltip.SetSuperTooltip(tab.TooltipProvider, tab.TooltipInfo);
        }

        private void TabMouseMove(object sender, MouseEventArgs e) {
            SuperTabItem2 item = (SuperTabItem2)sender;
            // Only entering a different tab restarts the delay; moving within the same tab does
            // nothing. HideSuperTooltip clears _lastMouseOverTab, so the new tab must be assigned
            // after it.
            if (item != _lastMouseOverTab) {
                HideSuperTooltip();
                _lastMouseOverTab = item;
                if (item != null)
                    _tooltipDisplayDelay.Start();
            }
        }

        private void TabStripMouseLeave(object sender, EventArgs e) {
            HideSuperTooltip();
            _lastMouseOverTab = null;
            _tooltipDisplayDelay.Stop();
        }

        private void TabStripMouseDown(object sender, MouseEventArgs e) {
            HideSuperTooltip();
            _tooltipDisplayDelay.Stop();
        }


        private void ShowSuperTooltip(SuperTabItem2 tab) {
            if (tab == null) return;

            OnShowSuperTooltip(tab);
            tab.TooltipProvider.Show();

            _lastMouseOverTab = tab;
        }

        protected virtual void OnShowSuperTooltip(SuperTabItem2 tab) {
            EventsHelper.Raise(ShowTooltip, tab, EventArgs.Empty);
        }

        /// <summary>
        /// Hides only the provider of the tab last hovered. When no tab is hovered there is nothing
        /// to hide.
        /// </summary>
        private void HideSuperTooltip() {
            if (_lastMouseOverTab == null) return;

            _lastMouseOverTab.TooltipProvider.Hide();
            _lastMouseOverTab = null;
        }

        /// <summary>
        /// Stop first so the tooltip is shown once per hover rather than on every 250 ms tick.
        /// </summary>
        private void TooltipDisplayDelayTick(object sender, EventArgs e) {
            _tooltipDisplayDelay.Stop();
            if (_lastMouseOverTab != null)
                ShowSuperTooltip(_lastMouseOverTab);
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                _tooltipDisplayDelay.Dispose();
                _superTooltip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
