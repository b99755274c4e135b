using System;
using System.Reflection;
using System.Windows.Forms;

namespace Obroria.Windows.Forms
{
    public static class DataGridViewExtender
    {
        /// <summary>
        /// Cette méthode static permet d'ajouter cette fonctionnalité a n'importe quel datagridview.
        /// </summary>
        /// <param name="dgv">DataGrid sur le datagridview le quel on veut appliquer cette méthode</param>
        /// <param name="setting">valeur true ou false</param>
        public static void DoubleBuffered(this DataGridView dgv, bool setting)
        {
            Type dgvType = dgv.GetType();

            // DoubleBuffered is protected on Control, so reflection sets it; GetProperty finds the
            // inherited member on derived grid types too.
            PropertyInfo pi = dgvType.GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
            pi.SetValue(dgv, setting, null);
        }
    }
}
