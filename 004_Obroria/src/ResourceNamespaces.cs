// The resource namespaces that RibbonBarBox, SuperTabItem2 and PropertyDialog import; each holds
// an empty class so that the namespace exists.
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
