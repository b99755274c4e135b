using System.Data;

namespace Obroria.Windows.Forms
{
	/// <summary>
	/// This interface is intended for implementation of a class that can provide a DataTable with a datapage.
	/// </summary>
	public interface IDataPageRetriever
	{
		/// <summary>
		/// Create a DataTable with a single page of data.
		/// </summary>
		/// <param name="lowerPageBoundary">Index of the first row to return.</param>
		/// <param name="rowsPerPage">Amount of rows to return.</param>
		/// <returns></returns>
		DataTable SupplyPageOfData(int lowerPageBoundary, int rowsPerPage);
	}
}
