using System;
using System.Windows.Forms;
using DevComponents.DotNetBar.Rendering;
using DevComponents.DotNetBar;
using Obroria.Windows.Forms;

namespace Obroria.DotNetBar
{
    /// <summary>
    /// Takes its active and dimmed colors from the global renderer's combo box colors, and
    /// reapplies them whenever that renderer's color table changes.
    /// </summary>
    public class NumericUpDownControl2 : NumericUpDownControl {
        Office2007Renderer colorRenderer;

        public NumericUpDownControl2() {
            // The cast throws InvalidCastException unless the global renderer is an
            // Office2007Renderer.
            Office2007Renderer renderer =
                (Office2007Renderer)DevComponents.DotNetBar.Rendering.GlobalManager.Renderer;
            colorRenderer = renderer;
            renderer.ColorTableChanged += Renderer_ColorTableChanged;
            UpdateColors();
        }

        void Renderer_ColorTableChanged(object sender, EventArgs e) {
            UpdateColors();
            this.UpdateBaseBackColor();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && colorRenderer != null) {
                colorRenderer.ColorTableChanged -= Renderer_ColorTableChanged;
                colorRenderer = null;
            }
            base.Dispose(disposing);
        }

        void UpdateColors() {
            Office2007Renderer renderer =
               (Office2007Renderer)DevComponents.DotNetBar.Rendering.GlobalManager.Renderer;

            DimmedBackColor = renderer.ColorTable.ComboBox.Default.Background;
            BackColor = renderer.ColorTable.ComboBox.MouseOver.Background;
        }
    }
}
