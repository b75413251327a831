/*
 * Checks the density curve, CMYK and conversion types, using linear density curves and flat
 * remission spectra from the two helpers.
 */
using System;

using Xunit;
using Zalterix.ColorLibrary;

namespace Zalterix.ColorLibrary.Tests
{
	public class ColorTypesTests
	{
		private static GraphD Curve(double start, double step)
		{
			GraphD g = new GraphD();
			for (int i = 0; i < 31; i++)
			{
				g.Values[i] = start + step * i;
			}
			return g;
		}

		private static Remission Flat(double value)
		{
			Remission r = new Remission();
			for (int i = 0; i < 31; i++)
			{
				r.Values[i] = value;
			}
			return r;
		}

		[Fact]
		public void GraphDCorrelationMaxDensityAndSubtraction()
		{
			GraphD rising = Curve(0.1, 0.02);
			// Correlation compares shape only: the rising curve scores 1 against a steeper rising
			// one and -1 against a falling one, whatever their offsets.
			Assert.Equal(1.0, rising.Correlation(Curve(0.5, 0.06)), 9);
			Assert.Equal(-1.0, rising.Correlation(Curve(1.0, -0.01)), 9);
			// A flat curve has zero spread after its first band is subtracted, so the result is
			// exactly 0.
			Assert.Equal(0.0, rising.Correlation(Curve(0.3, 0)));
			// 0.1 + 0.02 × 30 = 0.7, the value of the highest band.
			Assert.Equal(0.7, rising.MaxDensity(), 9);

			rising.Polfilter = true;
			rising.Reference = WhiteRefType.PaperWhite;
			// At band 30, 0.7 - 0.4 = 0.3. The flags come from the left operand, and the left
			// curve itself stays unchanged.
			GraphD difference = rising - Curve(0.1, 0.01);
			Assert.Equal(0.3, difference.Values[30], 9);
			Assert.True(difference.Polfilter);
			Assert.Equal(WhiteRefType.PaperWhite, difference.Reference);
			Assert.Equal(0.1, rising.Values[0], 9);
		}

		[Fact]
		public void CMYKDensityCorrelationIsTheDistance()
		{
			// Four differences of 0.5 give the square root of 1; differences of 0.3 and -0.4 give
			// 0.5.
			Assert.Equal(1.0, new CMYK(0.5, 0.5, 0.5, 0.5).DensityCorrelation(new CMYK(0, 0, 0, 0)), 9);
			Assert.Equal(0.5, new CMYK(1.3, 0.1, 0, 0).DensityCorrelation(new CMYK(1.0, 0.5, 0, 0)), 9);
		}

		[Fact]
		public void RemissionToGraphDGivesDensity()
		{
			Remission r = Flat(1.0);
			r.Values[3] = 0.1;
			r.Polfilter = true;
			r.Reference = WhiteRefType.PaperWhite;
			GraphD g = ColorTransform.RemissionToGraphD(r);
			Assert.Equal(0.0, g.Values[0], 9);
			// -log10(1) = 0 and -log10(0.1) = 1, and both flags carry over.
			Assert.Equal(1.0, g.Values[3], 9);
			Assert.True(g.Polfilter);
			Assert.Equal(WhiteRefType.PaperWhite, g.Reference);
		}

		[Fact]
		public void RemissionToLab()
		{
			Lab white = ColorTransform.RemissionToLab(Flat(1.0), IlluminantType.D50, ObserverType.TwoDegree);
			// Remission 1 in every band equals the white point, giving L* 100 and a*, b* 0.
			Assert.Equal(100.0, white.L, 6);
			Assert.Equal(0.0, white.a, 6);
			Assert.Equal(0.0, white.b, 6);

			Remission grey = Flat(0.5);
			grey.Reference = WhiteRefType.PaperWhite;
			Lab lab = ColorTransform.RemissionToLab(grey, IlluminantType.D50, ObserverType.TwoDegree);
			// Flat 0.5 gives L* = 116 × 0.7937 - 16 = 76.07 and stays neutral.
			Assert.Equal(76.07, lab.L, 2);
			Assert.Equal(0.0, lab.a, 6);
			Assert.Equal(0.0, lab.b, 6);
			Assert.Equal(WhiteRefType.PaperWhite, lab.Reference);

			// absorbs above 600 nm
			Remission cyan = Flat(0.85);
			for (int i = 20; i < 31; i++)
			{
				cyan.Values[i] = 0.05;
			}
			Lab cyanLab = ColorTransform.RemissionToLab(cyan, IlluminantType.D50, ObserverType.TwoDegree);
			// Absorbing 600 to 700 nm removes red, so a* and b* both turn negative.
			Assert.True(cyanLab.a < -20);
			Assert.True(cyanLab.b < -10);
		}
	}
}
