using System;

namespace Obroria.Windows.Forms
{
	/// <summary>
	/// Flags combine bitwise, e.g. User | Service is 3.
	/// </summary>
	[Flags]
	public enum AccessRights
	{
		User = 0x0001,
		Arguable = 0x0002,
		Service = 0x0002,
		Development = 0x0004,
	}
}
