using System;
using System.Reflection;
using System.Windows.Forms;
using Obroria.DotNetBar;
using Obroria.Windows.Forms;
using Xunit;

namespace Forms.Tests
{
	public class AboutBoxTests
	{
		/// <summary>
		/// The about box reads the entry assembly, which the test host does not have; so this
		/// assembly is started as the entry of a second application domain, whose Main reports
		/// what the box shows.
		/// </summary>
		[Fact]
		public void AboutBoxShowsProductVersionAndCopyrightOfTheEntryAssembly()
		{
			Assembly tests = typeof(AboutBoxTests).Assembly;
			AppDomain domain = AppDomain.CreateDomain("about", null, AppDomain.CurrentDomain.SetupInformation);
			try {
				domain.ExecuteAssembly(tests.Location, new[] { "about" });
				var shown = (string[])domain.GetData("about");
				string[] version = tests.GetCustomAttribute<AssemblyFileVersionAttribute>().Version.Split('.');
				Assert.Equal(tests.GetCustomAttribute<AssemblyProductAttribute>().Product, shown[0]);
				Assert.Equal("Version " + version[0] + "." + version[1] + " (Build " + version[2] + ")", shown[1]);
				Assert.Equal(tests.GetCustomAttribute<AssemblyCopyrightAttribute>().Copyright + ". All rights reserved.", shown[2]);
			}
			finally {
				AppDomain.Unload(domain);
			}
		}
	}

	static class Program
	{
		static void Main(string[] args)
		{
			if (args.Length == 1 && args[0] == "about")
				using (var box = new AboutBox())
					AppDomain.CurrentDomain.SetData("about", new[] {
						Ui.Named<LabelX>(box, "productName").Text,
						Ui.Named<LabelX>(box, "productVersion").Text,
						Ui.Named<LabelX>(box, "copyright").Text });
		}
	}
}
