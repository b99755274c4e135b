using System;
using System.Reflection;

namespace Obroria.Reflection
{
	public class AssemblyInfo
	{
		private Assembly _assembly;

		/// <summary>
		/// Creates a new AssemblyInfo Class using
		/// the Calling Assembly.
		/// </summary>
		public AssemblyInfo()
		{
			_assembly = Assembly.GetCallingAssembly();
		}

		/// <summary>
		/// Creates a new AssemblyInfo Class using
		/// the Assembly Passed in.
		/// </summary>
		public AssemblyInfo(Assembly assembly)
		{
			_assembly = assembly;
		}
		/// <summary>
		/// Returns the Assembly Title Property
		/// </summary>
		public string Titel
		{
			get
			{
				return ((AssemblyTitleAttribute)Attribute.GetCustomAttribute(_assembly, typeof(AssemblyTitleAttribute))).Title;
			}
		}
		/// <summary>
		/// Returns the Description property
		/// </summary>
		public string Description
		{
			get
			{
				return ((AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(_assembly, typeof(AssemblyDescriptionAttribute))).Description;
			}
		}
		/// <summary>
		/// Returns the Configuration Property
		/// </summary>
		public string Configuration
		{
			get
			{
				return ((AssemblyConfigurationAttribute)Attribute.GetCustomAttribute(_assembly, typeof(AssemblyConfigurationAttribute))).Configuration;
			}
		}
		/// <summary>
		/// Returns the Company Property
		/// </summary>
		public string Company
		{
			get
			{
				return ((AssemblyCompanyAttribute)Attribute.GetCustomAttribute(_assembly, typeof(AssemblyCompanyAttribute))).Company;
			}
		}
		/// <summary>
		/// Returns the Product Property
		/// </summary>
		public string Product
		{
			get
			{
				return ((AssemblyProductAttribute)Attribute.GetCustomAttribute(_assembly, typeof(AssemblyProductAttribute))).Product;
			}
		}
		/// <summary>
		/// Returns the Assembly Copyright Property
		/// </summary>
		public string Copyright
		{
			get
			{
				return ((AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(_assembly, typeof(AssemblyCopyrightAttribute))).Copyright;
			}
		}
		/// <summary>
		/// Returns the Assembly Trademark Property
		/// </summary>
		public string Trademark
		{
			get
			{
				AssemblyTrademarkAttribute attribute = (AssemblyTrademarkAttribute)Attribute.GetCustomAttribute(_assembly, typeof(AssemblyTrademarkAttribute));
				return attribute == null ? null : attribute.Trademark;
			}
		}
		/// <summary>
		/// Returns the File Version Property
		/// </summary>
		public string FileVersion
		{
			get
			{
				return ((AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(_assembly, typeof(AssemblyFileVersionAttribute))).Version.Trim();
			}
		}
	}
}
