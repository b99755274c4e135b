using System;
using System.Windows.Forms;
using DevComponents.DotNetBar;

namespace Obroria.DotNetBar
{
    /// <summary>
    /// Base for a control paired with its own ribbon tab. The tab's Tag refers back to this scope.
    /// </summary>
    public abstract class Scope : UserControl {
        private RibbonTabItem _ribbonTab;

        private Workspace _workspace;

        protected Scope(string ribbonTabTitle) {
            RibbonTab = new RibbonTabItem() {
                Checked = false,
                Name = ribbonTabTitle.Replace("&", ""),
                Text = ribbonTabTitle,
                Tag = this
            };

            // Reading Handle forces the window handle to be created during construction.
            var handle = this.Handle;
        }

        public RibbonTabItem RibbonTab { get => _ribbonTab; protected set => _ribbonTab = value; }

        public RibbonPanel RibbonPanel {
            get {
                return RibbonTab.Panel;
            }
            protected set {
                RibbonTab.Panel = value;
            }
        }

        public Workspace Workspace {
            get => _workspace; protected set => _workspace = value;
        }
    }
}
