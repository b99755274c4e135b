namespace Obroria.Drawing
{
	/// <summary>
	/// Tells how drawn pixels are merged into the pixels already in a DIB section.
	/// The code names each operation two ways, so the names come in pairs of equal value.
	/// </summary>
	public enum MergeOperation
	{
		/// <summary>
		/// The drawn pixel replaces the target pixel.
		/// </summary>
		Copy = 0,

		/// <summary>
		/// Same as <see cref="Copy"/>.
		/// </summary>
		Source = 0,

		/// <summary>
		/// The drawn pixel is OR-ed into the target pixel.
		/// </summary>
		AlphaBlend = 1,

		/// <summary>
		/// Same as <see cref="AlphaBlend"/>.
		/// </summary>
		Or = 1
	}
}
