namespace Obroria.Windows.Forms
{
	/// <summary>
	/// Implicit values 0 to 4 follow declaration order, so reordering changes them.
	/// </summary>
	public enum SliderXEventType
	{
		First,
		Last,
		SmallDecrement,
		SmallIncrement,
		ThumbPosition,
	}
}
