using System;

namespace Obroria.Windows.Forms
{
    /// <summary>
    /// Types de columns qui doit faire partie de l'interface datagridview.
    /// </summary>
    public enum ColumnDescriptorColumnType
    {
        /// <summary>
        /// Colonne de type none, C'est a dire la colonne ne contient pas les types au dessous.
        /// </summary>
        None = 0,
        /// <summary>
        /// Colonne de type integer sur la quelle on ne peut pas ajouter des nombres reels, soit des nombres quelconques avec l'hypothèse d'avoir les virgules.  
        /// </summary>
        Integer = 2,
        /// <summary>
        /// Colonne de type double sur la quelle on peut ajouter des nombres quelconques avec l'hypothèse d'avoir les virgules.  
        /// </summary>
        Double = 4,
        /// <summary>
        /// Colonne de type texte sur la quelle on ne peut pas ajouter des nombres.
        /// </summary>
        String = 6,
        /// <summary>
        /// Colonne de type combobox sur la quelle on ne peut pas ajouter des nombres.
        /// </summary>
        ComboBox = 8,
    }
}
