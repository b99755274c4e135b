// RibbonBarBox, SuperTabItem2 and PropertyDialog import these resource namespaces, which hold no
// type in the first commit; each gets an empty holder so that the namespace exists.
namespace Obroria.DotNetBar.Resources
{
	internal static class NamespaceHolder
	{
	}
}

namespace Obroria.Windows.Forms.Resources
{
	internal static class NamespaceHolder
	{
	}
}
