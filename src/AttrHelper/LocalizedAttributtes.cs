/*
 * Attributes that take a resource key and show the matching string from the shared resource
 * manager as a property's display name or category.
 */
using System;
using System.ComponentModel;
using PortfolioCommon.Properties;

namespace AttrHelper
{
	public class LocalizedDisplayNameAttribute : DisplayNameAttribute
	{
		private readonly string resourceName;

		public LocalizedDisplayNameAttribute(string resourceName)
		{
			this.resourceName = resourceName;
		}

		public override String DisplayName
		{
			// The lookup runs on every read, so the text follows whatever UI culture is current at
			// that moment.
			get { return Resources.ResourceManager.GetString(resourceName); }
		}
	}

	public class LocalizedCategoryAttribute : CategoryAttribute
	{

		private static string Localize(String key)
		{
			return Resources.ResourceManager.GetString(key);
		}

		/// <summary>
		/// Unlike the display name, the category text is resolved once, when the attribute is
		/// constructed.
		/// </summary>
		public LocalizedCategoryAttribute(string resourceName)
			: base (Localize(resourceName))
		{
		}
	}
}
