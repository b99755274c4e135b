namespace Obroria.DocumentView
{
	/// <summary>
	/// Base of the documents of the document/view pattern.
	/// </summary>
	public abstract class Document
	{
		protected Document()
		{
		}
	}
}
