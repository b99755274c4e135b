namespace Obroria.Windows.Forms
{
	/// <summary>
	/// Determines whether a dialog extension will appear on the right side of the dialog in the area originally occupied by the OK and Cancel buttons; on the bottom 
	/// of the dialog under the OK and Cancel buttons or neither.
	/// </summary>
	public enum DialogExtensionLocation
	{
		/// <summary>
		/// Dialog extension not available.
		/// </summary>
		None = 0,
		/// <summary>
		/// Dialog extension will appear to the right of the OK and Cancel buttons.
		/// </summary>
		Right = 1,
		/// <summary>
		/// Dialog extension will appear at the bottom of the dialog.
		/// </summary>
		Bottom = 2,
	}
}
