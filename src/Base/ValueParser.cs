using System;
using System.Globalization;

namespace Base
{
	public static class ValueParser
	{
		// numbers in settings are written in English culture
		private static CultureInfo m_englishCultureInfo = new CultureInfo("en-US");

		public static CultureInfo EnglishCultureInfo
		{
			get { return m_englishCultureInfo; }
		}
	}
}
