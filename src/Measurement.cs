/*
 * Named, timestamped set of measured values kept in a ListDictionary, with a helper that lists its
 * keys as strings.
 */
using System;
using System.Collections.Generic;

using System.Collections.Specialized;

namespace Zalterix.ColorLibrary
{
	public class Measurement
	{
        private DateTime m_measurementDateTime;
        public DateTime DateTime
        {
            get { return m_measurementDateTime; }
            set { m_measurementDateTime = value; }
        }

		private string m_name;

		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		// Values from the last measurement
		private ListDictionary m_values = new ListDictionary();
		
		public ListDictionary Values
		{
			get { return m_values; }
			set { m_values = value; }
		}

		/// <summary>
		/// Returns null when Values is null; otherwise one string per key in enumeration order,
		/// with ToString used for non-string keys.
		/// </summary>
		public List<string> GetContentList()
		{
			if (m_values == null)
				return null;

			List<string> list = new List<string>();
			foreach (Object o in m_values.Keys)
			{
				if (o is string)
				{
					list.Add(o as string);
				}
				else
				{
					list.Add(o.ToString());
				}
			}

			return list;
		}
	}
}
