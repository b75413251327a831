/*
 * Holds one 31-band remission spectrum with its Polfilter flag and white reference. Clone also
 * copies the value array, so changing a band in the copy leaves the original's bands unchanged.
 */
using System;

namespace Zalterix.ColorLibrary
{
	[Serializable]
	public class Remission : ICloneable
	{
		public Remission()
		{
			m_values = new double[31];
		}

		// remission factors (0 to 1) for 400 to 700 nm in 10 nm steps
		private double[] m_values;

		public double[] Values
		{
			get { return m_values; }
			set { m_values = value; }
		}

		private bool m_polfilter;

		public bool Polfilter
		{
			get { return m_polfilter; }
			set { m_polfilter = value; }
		}

		private WhiteRefType m_reference;

		public WhiteRefType Reference
		{
			get { return m_reference; }
			set { m_reference = value; }
		}

		#region ICloneable Members

		public object Clone()
		{
			Remission r = (Remission)MemberwiseClone();
			r.Values = (double[])m_values.Clone();
			return r;
		}
		#endregion
	}
}
