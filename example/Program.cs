/*
 * Builds a twelve-patch reference bar from synthetic spectra and simulates a seven-patch strip
 * read from that bar. It then places the strip on the bar, corrects it to paper white and prints
 * each patch's density. The strip patches carry only measured spectra, densities, Lab and CMYK
 * values. MatchColorBar runs first because the density loop reads the colours that the match
 * assigns.
 */
using System;
using System.Collections.Generic;

using ICSharpCode.Core;
using Zalterix.ColorLibrary;

namespace Example
{
	// Evaluates a measured strip against a reference colour bar, as a press-room program does.
	public static class Program
	{
		// 0 paper; 1 to 4 cyan, magenta, yellow and black absorb their part of 400 to 700 nm
		private static Remission Spectrum(int color)
		{
			Remission r = new Remission();
			// Band b is 400 + 10b nm: yellow absorbs bands 0 to 9, magenta 10 to 19, cyan 20 to
			// 30, black all of them and paper (0) none.
			for (int band = 0; band < 31; band++)
			{
				bool absorbed = color == 4 || (color == 1 && band >= 20) ||
					(color == 2 && band >= 10 && band < 20) || (color == 3 && band < 10);
				// Absorbed bands rise slightly with the band: band 25 gives 0.065, a density of
				// about 1.19, against 0.88 (about 0.056) for unabsorbed bands.
				r.Values[band] = absorbed ? 0.04 + 0.001 * band : 0.88;
			}
			return r;
		}

		public static void Main()
		{
			// the host program's setting
			PropertyService.Set("PaperDensThreshold", "0.25");

			ColorBarMeasurement reference = new ColorBarMeasurement();
			reference.PatchWidth = 6;
			reference.ZoneWidth = 32;
			reference.NoOfColorsUsed = 4;
			reference.PatchColorsRemission = new List<Remission>();
			int[] colors = new int[] { 0, 1, 2, 3, 4, 0, 0, 4, 3, 2, 1, 0 };
			string[] types = new string[] { "CAL", "SD", "SD", "SD", "SD", "NO", "CAL", "SD", "SD", "SD", "SD", "NO" };
			for (int i = 0; i < colors.Length; i++)
			{
				// Only the first four passes add ink spectra, so PatchColorsRemission holds cyan,
				// magenta, yellow and black at indices 0 to 3.
				if (i < 4)
				{
					reference.PatchColorsRemission.Add(Spectrum(i + 1));
				}
				ColorBarPatchMeasurement patch = new ColorBarPatchMeasurement();
				patch.PatchType = types[i];
				patch.PatchColor = colors[i];
				patch.PatchColors.Add(colors[i] == 0 ? 0 : 100);
				patch.RemissionValue = Spectrum(colors[i]);
				reference.Patches.Add(patch);
			}

			// the strip the spectrophotometer read, from reference patch 5 on
			ColorBarMeasurement strip = new ColorBarMeasurement();
			strip.PatchWidth = 6;
			// Seven reference patches, 5 to 11 counting from 1: black, paper, paper, black,
			// yellow, magenta, cyan.
			for (int i = 4; i < 11; i++)
			{
				ColorBarPatchMeasurement patch = new ColorBarPatchMeasurement();
				patch.RemissionValue = Spectrum(colors[i]);
				patch.GraphDValue = ColorTransform.RemissionToGraphD(patch.RemissionValue);
				patch.LabValue = ColorTransform.RemissionToLab(patch.RemissionValue, IlluminantType.D50, ObserverType.TwoDegree);
				// Bands 25, 15 and 5 (650, 550 and 450 nm) lie in the cyan, magenta and yellow
				// absorptions. For the black patch they read about 1.19, 1.26 and 1.35, and K
				// takes the least, 1.19.
				double c = patch.GraphDValue.Values[25];
				double m = patch.GraphDValue.Values[15];
				double y = patch.GraphDValue.Values[5];
				patch.CMYK = new CMYK(c, m, y, Math.Min(c, Math.Min(m, y)));
				patch.CMYK.Reference = WhiteRefType.PaperWhite;
				strip.Patches.Add(patch);
			}

			int firstPatch;
			int noOfPatches;
			double result = strip.MatchColorBar(reference, reference.Patches.Count, null, out firstPatch, out noOfPatches);
			strip.CorrectPaperWhite();

			Console.WriteLine("First patch: " + strip.FirstPatch + "  Last patch: " + strip.LastPatch);
			Console.WriteLine("Zones: " + strip.FirstZone + " to " + strip.LastZone + "  Valid: " + strip.MatchColorBarIsValid(result));
			foreach (ColorBarPatchMeasurement patch in strip.Patches)
			{
				// As the patch tests expect, channels 1 to 4 give the C, M, Y or K density, and 0
				// (paper) gives K.
				patch.CalculateDensity(patch.PatchColor);
				Console.WriteLine(patch.ToString() + "  Channel density: " + patch.Density.ToString("f2"));
			}
		}
	}
}
