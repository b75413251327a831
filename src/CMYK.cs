using System;

namespace Zalterix.ColorLibrary
{
	/// <summary>
	/// Densities of the four process colours.
	/// </summary>
	[Serializable]
	public class CMYK : ICloneable
	{
		public CMYK()
		{
		}

		public CMYK(double c, double m, double y, double k)
		{
			m_c = c;
			m_m = m;
			m_y = y;
			m_k = k;
		}

		private double m_c;

		public double C
		{
			get { return m_c; }
			set { m_c = value; }
		}

		private double m_m;

		public double M
		{
			get { return m_m; }
			set { m_m = value; }
		}

		private double m_y;

		public double Y
		{
			get { return m_y; }
			set { m_y = value; }
		}

		private double m_k;

		public double K
		{
			get { return m_k; }
			set { m_k = value; }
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

		private FilterType m_filter;

		public FilterType Filter
		{
			get { return m_filter; }
			set { m_filter = value; }
		}

		/// <summary>
		/// Distance between the two density sets: the square root of the summed squared
		/// differences of C, M, Y and K.
		/// </summary>
		public double DensityCorrelation(CMYK other)
		{
			double dc = m_c - other.C;
			double dm = m_m - other.M;
			double dy = m_y - other.Y;
			double dk = m_k - other.K;
			return Math.Sqrt(dc * dc + dm * dm + dy * dy + dk * dk);
		}

		#region ICloneable Members

		public object Clone()
		{
			return MemberwiseClone();
		}
		#endregion
	}
}
