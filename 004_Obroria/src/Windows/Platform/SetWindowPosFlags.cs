using System;

namespace Obroria.Windows.Platform
{
	/// <summary>
	/// The SWP_* flags of SetWindowPos.
	/// </summary>
	[Flags]
	public enum SetWindowPosFlags : uint
	{
		IgnoreResize = 0x0001,
		IgnoreMove = 0x0002,
		DoNotActivate = 0x0010,
		HideWindow = 0x0080,
		DoNotChangeOwnerZOrder = 0x0200,
		DeferErase = 0x2000,
		AsynchronousWindowPosition = 0x4000,
	}
}
