/*
 * Turns 31-band remission spectra into spectral densities and into CIE L*a*b* values. Density is
 * -log10 of each band's remission and keeps the spectrum's Polfilter and Reference flags. Lab
 * weights the spectrum by the D50 power and the matching functions, divides by the same sums for a
 * perfect white and applies the CIE cube-root function. Both methods read exactly 31 values: a
 * shorter array throws, and extra entries are ignored.
 */
using System;

namespace Zalterix.ColorLibrary
{
	/// <summary>
	/// Conversions of 31-band remission spectra (400 to 700 nm in 10 nm steps).
	/// </summary>
	public static class ColorTransform
	{
		// CIE D50 relative spectral power, 400 to 700 nm
		private static readonly double[] m_d50 = new double[]
		{
			49.308, 56.513, 60.034, 57.818, 74.825, 87.247, 90.612, 91.368, 95.109, 91.963,
			95.724, 96.613, 97.129, 102.099, 100.755, 102.317, 100.000, 97.735, 98.918, 93.499,
			97.688, 99.269, 99.042, 95.722, 98.857, 95.667, 98.190, 103.003, 99.133, 87.381,
			91.604
		};

		// CIE 1931 2 degree colour-matching functions, 400 to 700 nm
		private static readonly double[] m_xBar = new double[]
		{
			0.014310, 0.043510, 0.134380, 0.283900, 0.348280, 0.336200, 0.290800, 0.195360,
			0.095640, 0.032010, 0.004900, 0.009300, 0.063270, 0.165500, 0.290400, 0.433450,
			0.594500, 0.762100, 0.916300, 1.026300, 1.062200, 1.002600, 0.854450, 0.642400,
			0.447900, 0.283500, 0.164900, 0.087400, 0.046770, 0.022700, 0.011359
		};

		private static readonly double[] m_yBar = new double[]
		{
			0.000396, 0.001210, 0.004000, 0.011600, 0.023000, 0.038000, 0.060000, 0.090980,
			0.139020, 0.208020, 0.323000, 0.503000, 0.710000, 0.862000, 0.954000, 0.994950,
			0.995000, 0.952000, 0.870000, 0.757000, 0.631000, 0.503000, 0.381000, 0.265000,
			0.175000, 0.107000, 0.061000, 0.032000, 0.017000, 0.008210, 0.004102
		};

		private static readonly double[] m_zBar = new double[]
		{
			0.067850, 0.207400, 0.645600, 1.385600, 1.747060, 1.772110, 1.669200, 1.287640,
			0.812950, 0.465180, 0.272000, 0.158200, 0.078250, 0.042160, 0.020300, 0.008750,
			0.003900, 0.002100, 0.001650, 0.001100, 0.000800, 0.000340, 0.000190, 0.000050,
			0.000020, 0.000000, 0.000000, 0.000000, 0.000000, 0.000000, 0.000000
		};

		/// <summary>
		/// Density -log10(R) in each band.
		/// </summary>
		public static GraphD RemissionToGraphD(Remission remission)
		{
			// A new curve is built, and the remission passed in is left unchanged.
			GraphD graphD = new GraphD();
			graphD.Polfilter = remission.Polfilter;
			graphD.Reference = remission.Reference;
			for (int i = 0; i < 31; i++)
			{
				// Remission 0.1 gives density 1 and remission 1 gives 0. Remission 0 gives
				// positive infinity, and a negative remission gives NaN.
				graphD.Values[i] = -Math.Log10(remission.Values[i]);
			}
			return graphD;
		}

		/// <summary>
		/// CIE 1976 L*a*b* under D50 and the 2 degree observer, the only ones there are; the white
		/// point is remission 1 in every band.
		/// </summary>
		public static Lab RemissionToLab(Remission remission, IlluminantType illuminant, ObserverType observer)
		{
			double x = 0;
			double y = 0;
			double z = 0;
			double xn = 0;
			double yn = 0;
			double zn = 0;
			// Summing the weights alone gives the white point, so a flat remission r makes X/Xn =
			// Y/Yn = Z/Zn = r, which yields a* = b* = 0.
			for (int i = 0; i < 31; i++)
			{
				xn += m_d50[i] * m_xBar[i];
				yn += m_d50[i] * m_yBar[i];
				zn += m_d50[i] * m_zBar[i];
				x += remission.Values[i] * m_d50[i] * m_xBar[i];
				y += remission.Values[i] * m_d50[i] * m_yBar[i];
				z += remission.Values[i] * m_d50[i] * m_zBar[i];
			}

			double fx = LabFunction(x / xn);
			double fy = LabFunction(y / yn);
			double fz = LabFunction(z / zn);

			Lab lab = new Lab();
			// For remission 0.5 in every band, t = 0.5 and f = 0.7937, so L* = 116 × 0.7937 - 16 =
			// 76.07, the value the tests expect.
			lab.L = 116 * fy - 16;
			lab.a = 500 * (fx - fy);
			lab.b = 200 * (fy - fz);
			lab.Reference = remission.Reference;
			lab.Illuminant = illuminant;
			lab.Observer = observer;
			return lab;
		}

		// CIE f(t), linear below (6/29)^3
		private static double LabFunction(double t)
		{
			double delta = 6.0 / 29.0;
			// The threshold is about 0.008856. At it, both branches give 6/29, so f is continuous,
			// and t = 0 yields 4/29 instead of a cube root.
			if (t > delta * delta * delta)
			{
				return Math.Pow(t, 1.0 / 3.0);
			}
			return t / (3 * delta * delta) + 4.0 / 29.0;
		}
	}
}
