using System;

namespace Zalterix.ColorLibrary
{
	/// <summary>
	/// Spectral density curve: 31 densities for 400 to 700 nm in 10 nm steps.
	/// </summary>
	[Serializable]
	public class GraphD : ICloneable
	{
		public GraphD()
		{
			m_values = new double[31];
		}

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

		/// <summary>
		/// Pearson correlation coefficient of the two curves; 0 when either is flat. Each curve is
		/// taken relative to its first band, so a flat one has exactly zero spread.
		/// </summary>
		public double Correlation(GraphD other)
		{
			int n = m_values.Length;
			double meanThis = 0;
			double meanOther = 0;
			for (int i = 0; i < n; i++)
			{
				meanThis += m_values[i] - m_values[0];
				meanOther += other.Values[i] - other.Values[0];
			}
			meanThis /= n;
			meanOther /= n;

			double sumProduct = 0;
			double sumThis = 0;
			double sumOther = 0;
			for (int i = 0; i < n; i++)
			{
				double dThis = m_values[i] - m_values[0] - meanThis;
				double dOther = other.Values[i] - other.Values[0] - meanOther;
				sumProduct += dThis * dOther;
				sumThis += dThis * dThis;
				sumOther += dOther * dOther;
			}

			if (sumThis == 0 || sumOther == 0)
			{
				return 0;
			}
			return sumProduct / Math.Sqrt(sumThis * sumOther);
		}

		public double MaxDensity()
		{
			double max = m_values[0];
			for (int i = 1; i < m_values.Length; i++)
			{
				max = Math.Max(max, m_values[i]);
			}
			return max;
		}

		// band by band; the result keeps the left curve's Polfilter and Reference
		public static GraphD operator -(GraphD left, GraphD right)
		{
			GraphD result = new GraphD();
			result.Polfilter = left.Polfilter;
			result.Reference = left.Reference;
			for (int i = 0; i < result.Values.Length; i++)
			{
				result.Values[i] = left.Values[i] - right.Values[i];
			}
			return result;
		}

		#region ICloneable Members

		public object Clone()
		{
			GraphD g = (GraphD)MemberwiseClone();
			g.Values = (double[])m_values.Clone();
			return g;
		}
		#endregion
	}
}
