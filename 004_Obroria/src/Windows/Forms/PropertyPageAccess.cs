using System;

namespace Obroria.Windows.Forms
{
	/// <summary>
	/// Same bit values as AccessRights, e.g. User | Development is 5.
	/// </summary>
	[Flags]
	public enum PropertyPageAccess
	{
		User = 0x0001,
		Service = 0x0002,
		Development = 0x0004,
	}
}
