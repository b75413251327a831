// Stand-in for SharpDevelop's ICSharpCode.Core PropertyService, which no registry serves: an
// in-memory settings store that the host program fills through Set.
using System;
using System.Collections.Generic;

namespace ICSharpCode.Core
{
	public static class PropertyService
	{
		private static Dictionary<string, string> m_properties = new Dictionary<string, string>();

		/// <summary>
		/// Returns the setting's text, or "" when it is not set.
		/// </summary>
		public static string Get(string key)
		{
			string value;
			if (m_properties.TryGetValue(key, out value))
			{
				return value;
			}
			return "";
		}

		public static void Set(string key, string value)
		{
			m_properties[key] = value;
		}
	}
}
