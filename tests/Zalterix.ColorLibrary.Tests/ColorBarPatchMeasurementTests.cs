/*
 * Checks which density CalculateDensity picks for a channel and the text that ToString builds.
 * Both use one SD patch with CMYK 1.25, 0.1, 0.05, 0.2 and a density curve that rises by 0.1 per
 * band.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Xunit;
using Zalterix.ColorLibrary;

namespace Zalterix.ColorLibrary.Tests
{
	public class ColorBarPatchMeasurementTests
	{
		private static ColorBarPatchMeasurement Patch()
		{
			ColorBarPatchMeasurement p = new ColorBarPatchMeasurement();
			p.PatchType = "SD";
			p.PatchColors = new List<int>(new int[] { 100, 0 });
			p.CMYK = new CMYK(1.25, 0.1, 0.05, 0.2);
			p.LabValue.L = 55.04;
			p.LabValue.a = -37;
			p.LabValue.b = -50.06;
			for (int i = 0; i < 31; i++)
			{
				p.GraphDValue.Values[i] = i / 10.0;
			}
			return p;
		}

		[Fact]
		public void CalculateDensityByChannel()
		{
			ColorBarPatchMeasurement p = Patch();
			// Channel 2 picks M, 0 picks K, and 550 is read as a wavelength: band (550 - 400) / 10
			// = 15, density 1.5.
			p.CalculateDensity(2);
			Assert.Equal(0.1, p.Density);
			Assert.Equal(new double[] { 1.25, 0.1, 0.05, 0.2 }, p.Densities);

			p.CalculateDensity(550);
			Assert.Equal(1.5, p.Density);
			Assert.Equal(550, p.DensityChannel);

			p.CalculateDensity(0);
			Assert.Equal(0.2, p.Density);
		}

		[Fact]
		public void ToStringSummarisesThePatch()
		{
			// The invariant culture fixes the decimal point. Densities print with two decimals and
			// Lab with one, so -50.06 shows as -50.1.
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			Assert.Equal("Type: SD  Colors: 100 0  Density:  C: 1.25  M: 0.10  Y: 0.05  K: 0.20  Lab: 55.0 -37.0 -50.1",
				Patch().ToString());
		}
	}
}
