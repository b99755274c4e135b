using System.Windows.Forms;

namespace Obroria.Windows.Forms
{
    /// <summary>
    /// Types qui implèmente cette interface représente les objets qui doit enregister la touche du clavier pressé.  
    /// </summary>
    public interface IModifierKeysHandler
    {
        /// <summary>
        /// Méthode appélé en premier lieu pour enregistrer la touche du clavier pressé.  
        /// </summary>
        /// <param name="sender">Objet qui invoque.</param>
        /// <param name="e">KeyEventArgs.</param>
        void OnModifierKeyDown(Control sender, KeyEventArgs e);

        /// <summary>
        /// Méthode appélé en second lieu pour enregistrer la touche du clavier pressé.  
        /// </summary>
        /// <param name="e">KeyEventArgs.</param>
        void OnModifierKeyUp(Control sender, KeyEventArgs e);

        /// <summary>
        /// Lorsqu'une touche Modifier est enfoncée.
        /// </summary>
        event KeyEventHandler ModifierKeyDown;

        /// <summary>
        /// Lorsqu'une touche Modifier est desserrée.
        /// </summary>
        event KeyEventHandler ModifierKeyUp;
    }
}
