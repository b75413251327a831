/*
 * Checks how a measured strip is placed on a reference colour bar and how its unprinted patches
 * are retyped. It also checks paper-white correction and how the strip is copied. Bar builds the
 * twelve-patch reference with four ink spectra, and Strip cuts a run out of the same sequence with
 * no types or colours, so types read back after MatchColorBar or CheckColorBar were assigned by
 * those calls. Patches 5 wide and zones 20 wide set the expected zone numbers. One test changes
 * the static paper-density setting and clears it afterwards.
 */
using System;
using System.Collections.Generic;

using ICSharpCode.Core;
using Xunit;
using Zalterix.ColorLibrary;

// PropertyService is static: no test runs alongside the one that sets PaperDensThreshold
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalterix.ColorLibrary.Tests
{
	public class ColorBarMeasurementTests
	{
		// the reference bar: patch type and PatchColor (0 paper, 1 to 4 cyan, magenta, yellow, black)
		private static readonly string[] m_barTypes = new string[]
		{
			"CAL", "SD", "SD", "SD", "SD", "NO", "CAL", "SD", "SD", "SD", "SD", "NO"
		};
		/// <summary>
		/// The second half orders its inks yellow, black, cyan, magenta, unlike the first, so the
		/// ink order tells the two halves apart.
		/// </summary>
		private static readonly int[] m_barColors = new int[] { 0, 1, 2, 3, 4, 0, 0, 3, 4, 1, 2, 0 };

		// paper reflects 0.9; an ink absorbs its bands down to 0.05
		private static Remission Ink(int color)
		{
			Remission r = new Remission();
			for (int i = 0; i < 31; i++)
			{
				r.Values[i] = 0.9;
				// Cyan absorbs bands 20 to 30, magenta 10 to 19 and yellow 0 to 9. Colour 0 stays
				// paper at 0.9 everywhere, a density of about 0.046.
				if ((color == 1 && i >= 20) || (color == 2 && i >= 10 && i < 20) || (color == 3 && i < 10))
				{
					r.Values[i] = 0.05;
				}
				if (color == 4)
				{
					// Black is not flat: 0.08 below 500 nm and 0.03 above, densities of about 1.10
					// and 1.52.
					r.Values[i] = i < 10 ? 0.08 : 0.03;
				}
			}
			return r;
		}

		private static ColorBarPatchMeasurement Patch(string type, int color, Remission remission)
		{
			ColorBarPatchMeasurement p = new ColorBarPatchMeasurement();
			p.PatchType = type;
			p.RemissionValue = remission;
			p.GraphDValue = ColorTransform.RemissionToGraphD(remission);
			// Only ink patches get a PatchColor and a four-entry coverage list with 100 in the
			// ink's slot; colour 0 leaves both untouched.
			if (color > 0)
			{
				p.PatchColor = color;
				p.PatchColors = new List<int>(new int[] { 0, 0, 0, 0 });
				p.PatchColors[color - 1] = 100;
			}
			return p;
		}

		private static ColorBarMeasurement Bar()
		{
			ColorBarMeasurement cb = new ColorBarMeasurement();
			cb.PatchWidth = 5;
			cb.ZoneWidth = 20;
			cb.NoOfColorsUsed = 4;
			cb.PatchColorsRemission = new List<Remission>();
			for (int color = 1; color <= 4; color++)
			{
				cb.PatchColorsRemission.Add(Ink(color));
			}
			for (int i = 0; i < m_barTypes.Length; i++)
			{
				cb.Patches.Add(Patch(m_barTypes[i], m_barColors[i], Ink(m_barColors[i])));
			}
			return cb;
		}

		// a measured strip read from the reference patch first (1-based) on
		private static ColorBarMeasurement Strip(int first, int count)
		{
			ColorBarMeasurement strip = new ColorBarMeasurement();
			strip.PatchWidth = 5;
			for (int i = 0; i < count; i++)
			{
				// The modulo wraps the index, so a run can continue past patch 12 into patch 1. A
				// null type and colour 0 leave all labelling to the code under test.
				strip.Patches.Add(Patch(null, 0, Ink(m_barColors[(first - 1 + i) % m_barColors.Length])));
			}
			return strip;
		}

		private static double MatchWithLightCyanOnCal()
		{
			// Patches 1 to 6, with the first (a CAL position) replaced by paper whose bands 20 to
			// 30 reflect 0.5, a density of about 0.30 there.
			ColorBarMeasurement strip = Strip(1, 6);
			Remission lightCyan = Ink(0);
			for (int i = 20; i < 31; i++)
			{
				lightCyan.Values[i] = 0.5;
			}
			strip.Patches[0] = Patch(null, 0, lightCyan);

			int firstPatch;
			int noOfPatches;
			return strip.MatchColorBar(Bar(), 12, null, out firstPatch, out noOfPatches);
		}

		[Fact]
		public void PaperDensThresholdSettingDecidesWhatCountsAsPrinted()
		{
			try
			{
				// a light cyan (density 0.3) on a CAL position counts as printed under 0.2
				double byDefault = MatchWithLightCyanOnCal();
				// One of six patches disagrees with the bar, so the expected score is 1 - 1/6,
				// about 0.833.
				Assert.Equal(1.0 - 1.0 / 6.0, byDefault, 9);

				PropertyService.Set("PaperDensThreshold", "0.5");
				// Under a threshold of 0.5, a density of 0.30 counts as paper, so all six patches
				// agree.
				Assert.Equal(1.0, MatchWithLightCyanOnCal(), 9);

				PropertyService.Set("PaperDensThreshold", "half");
				// Text that does not parse as a number is expected to act like the unset default.
				Assert.Equal(byDefault, MatchWithLightCyanOnCal(), 9);
			}
			finally
			{
				// Get also returns "" for an unset key, so this restores the default for later
				// tests, and the finally block runs even when an assertion fails.
				PropertyService.Set("PaperDensThreshold", "");
			}
		}

		[Fact]
		public void PatchesAreLaidEndToEnd()
		{
			ColorBarMeasurement strip = Strip(1, 3);
			strip.FirstPatchPosition = 10;
			// The expected values describe an end-to-end layout: index k starts at 10 + 5k, so
			// index 2 starts at 20, and the width of 25 is where the last patch ends (10 + 3 × 5).
			Assert.Equal(25.0, strip.MeasurementWidth);
			Assert.Equal(10.0, strip.Patches[0].PatchPosition);
			Assert.Equal(20.0, strip.Patches[2].PatchPosition);
			Assert.Equal(5.0, strip.Patches[2].PatchWidth);
		}

		[Fact]
		public void MatchColorBarPlacesTheStripAndDropsLeadingNoPatches()
		{
			// reference patches 6 (NO) to 11
			ColorBarMeasurement strip = Strip(6, 6);
			int firstPatch;
			int noOfPatches;
			// Reference patches 6 to 11 are NO, CAL, yellow, black, cyan and magenta.
			double result = strip.MatchColorBar(Bar(), 12, null, out firstPatch, out noOfPatches);

			Assert.True(strip.MatchColorBarIsValid(result));
			// A score of 0.7 is expected to be invalid, so the validity limit lies above it.
			Assert.False(strip.MatchColorBarIsValid(0.7));
			// The leading NO patch is dropped, so the strip starts at patch 7 and keeps five
			// patches, 7 to 11.
			Assert.Equal(7, firstPatch);
			Assert.Equal(7, strip.FirstPatch);
			Assert.Equal(11, strip.LastPatch);
			// Patch 7 starts at 30 and patch 11 ends at 55, which fall in zones 2 and 3 when zone
			// 1 covers 0 to 20.
			Assert.Equal(2, strip.FirstZone);
			Assert.Equal(3, strip.LastZone);
			Assert.Equal(5, strip.Patches.Count);
			Assert.Equal("CAL", strip.Patches[0].PatchType);
			Assert.Equal("SD", strip.Patches[1].PatchType);
			Assert.Equal(3, strip.Patches[1].PatchColor);
			Assert.Equal(strip.FirstPatchPosition + 5, strip.Patches[1].PatchPosition);
		}

		[Fact]
		public void MatchColorBarScoresSdPatchesByInkOrBySpectrum()
		{
			// reference patches with no spectra of their own: the ink spectra decide
			ColorBarMeasurement cb = Bar();
			foreach (ColorBarPatchMeasurement patch in cb.Patches)
			{
				// With every reference patch set to paper, only PatchColorsRemission can tell the
				// ink patches apart, yet the match must still land on patch 7.
				patch.RemissionValue = Ink(0);
			}
			ColorBarMeasurement strip = Strip(6, 6);
			int firstPatch;
			int noOfPatches;
			Assert.True(strip.MatchColorBarIsValid(strip.MatchColorBar(cb, 12, null, out firstPatch, out noOfPatches)));
			Assert.Equal(7, firstPatch);

			// no ink spectra: the reference patches' spectra decide
			cb = Bar();
			cb.PatchColorsRemission = null;
			// GetRange(7, 4) keeps bar patches 8 to 11 (yellow, black, cyan, magenta), with no CAL
			// or NO patch. Strip(10, 2) reads cyan and magenta, which sit at positions 3 and 4 of
			// the shortened bar.
			cb.Patches = cb.Patches.GetRange(7, 4);
			strip = Strip(10, 2);
			Assert.True(strip.MatchColorBarIsValid(strip.MatchColorBar(cb, 4, null, out firstPatch, out noOfPatches)));
			Assert.Equal(3, firstPatch);
			Assert.Equal(1, strip.Patches[0].PatchColor);

			// no ink spectra on a bar with CAL and NO patches
			cb = Bar();
			cb.PatchColorsRemission = null;
			strip = Strip(6, 6);
			strip.MatchColorBar(cb, 12, null, out firstPatch, out noOfPatches);
			Assert.Equal(7, firstPatch);
		}

		[Fact]
		public void CheckColorBarRetypesUnprintedPatches()
		{
			// A cyan patch at bar position 2, followed by a paper patch at position 3, where the
			// bar expects magenta.
			ColorBarMeasurement strip = Strip(2, 1);
			strip.Patches.Add(Patch(null, 0, Ink(0)));
			strip.FirstPatch = 2;
			strip.CheckColorBar(Bar(), ColorTransform.RemissionToGraphD(Ink(0)));

			// The printed cyan keeps SD and takes the bar's colour and coverage, 100 0 0 0. The
			// unprinted magenta position becomes NO but still reports colour 2.
			Assert.Equal("SD", strip.Patches[0].PatchType);
			Assert.Equal(1, strip.Patches[0].PatchColor);
			Assert.Equal(new List<int>(new int[] { 100, 0, 0, 0 }), strip.Patches[0].PatchColors);
			Assert.Equal("NO", strip.Patches[1].PatchType);
			Assert.Equal(2, strip.Patches[1].PatchColor);
		}

		/// <summary>
		/// Runs CheckColorBar on a one-patch strip placed at bar position first, with no paper
		/// curve, and returns the type it assigns.
		/// </summary>
		private static string CheckedType(ColorBarMeasurement cb, int first, Remission measured, bool skip, bool fullArea)
		{
			ColorBarMeasurement strip = new ColorBarMeasurement();
			strip.Patches.Add(Patch(null, 0, measured));
			strip.FirstPatch = first;
			strip.SkipNoFieldCheck = skip;
			strip.IsFullArea = fullArea;
			strip.CheckColorBar(cb, null);
			return strip.Patches[0].PatchType;
		}

		[Fact]
		public void CheckColorBarCoverageSkipAndFullAreaRules()
		{
			// faint magentas of density 0.08 and 0.02 on the magenta patch 3
			Remission faint = new Remission();
			Remission fainter = new Remission();
			for (int i = 0; i < 31; i++)
			{
				// Math.Pow(10, -d) is the remission of density d, so these bands read exactly 0.08
				// and 0.02 and the rest read 0.
				faint.Values[i] = i >= 10 && i < 20 ? Math.Pow(10, -0.08) : 1;
				fainter.Values[i] = i >= 10 && i < 20 ? Math.Pow(10, -0.02) : 1;
			}
			ColorBarMeasurement cb = Bar();
			Assert.Equal("NO", CheckedType(cb, 3, faint, false, false));
			cb.Patches[2].PatchType = "DP";
			Assert.Equal("NO", CheckedType(cb, 3, faint, false, false));
			cb.Patches[2].PatchColors[1] = 50;
			// At the magenta position, 0.08 counts as unprinted for SD, and for DP at full
			// coverage, but at 50 coverage the faint patch keeps DP.
			Assert.Equal("DP", CheckedType(cb, 3, faint, false, false));
			cb.Patches[2].PatchColor = 0;
			Assert.Equal("DP", CheckedType(cb, 3, Ink(2), false, false));
			cb.Patches[2].PatchType = "SD0";
			cb.Patches[2].PatchColors[1] = 100;
			// An SD0 position keeps its type even at density 0.02.
			Assert.Equal("SD0", CheckedType(cb, 3, fainter, false, false));

			// SkipNoFieldCheck leaves paper on the cyan position as SD. IsFullArea turns a printed
			// cyan there into NO, and turns paper on CAL position 1 into NO. Without these flags,
			// a cyan on CAL stays CAL.
			Assert.Equal("SD", CheckedType(cb, 2, Ink(0), true, false));
			Assert.Equal("NO", CheckedType(cb, 2, Ink(1), false, true));
			Assert.Equal("NO", CheckedType(cb, 1, Ink(0), false, true));
			Assert.Equal("CAL", CheckedType(cb, 1, Ink(1), false, false));
		}

		/// <summary>
		/// Paper CAL, cyan SD and black CAL patches. Only the paper patch gets the given white
		/// reference on its CMYK and Lab; the other two CMYK values keep Absolute, the enum's first
		/// value.
		/// </summary>
		private static ColorBarMeasurement PaperStrip(WhiteRefType reference)
		{
			ColorBarMeasurement strip = new ColorBarMeasurement();
			strip.Patches.Add(Patch("CAL", 0, Ink(0)));
			strip.Patches.Add(Patch("SD", 1, Ink(1)));
			strip.Patches.Add(Patch("CAL", 0, Ink(4)));
			strip.Patches[0].CMYK = new CMYK(0.04, 0.04, 0.04, 0.04);
			strip.Patches[1].CMYK = new CMYK(1.3, 0.1, 0.05, 0.04);
			strip.Patches[2].CMYK = new CMYK(1.4, 1.4, 1.4, 1.4);
			strip.Patches[0].CMYK.Reference = reference;
			strip.Patches[0].LabValue.Reference = reference;
			return strip;
		}

		[Fact]
		public void CorrectPaperWhiteSubtractsAndDividesPaper()
		{
			ColorBarMeasurement strip = PaperStrip(WhiteRefType.PaperWhite);
			// Paper at 0.9 becomes the white: C drops from 1.3 by 0.04 to 1.26, the paper patch's
			// K drops to 0, cyan's band 25 becomes 0.05 / 0.9, and the paper's own L* reaches 100.
			Assert.True(strip.CorrectPaperWhite());

			Assert.Equal(-Math.Log10(0.9), strip.PaperWhiteGraphD.Values[0], 9);
			Assert.Equal(0.9, strip.PaperWhiteRemission.Values[0], 9);
			Assert.Equal(1.26, strip.Patches[1].CMYK.C, 9);
			Assert.Equal(0.0, strip.Patches[0].CMYK.K, 9);
			Assert.Equal(-Math.Log10(0.05 / 0.9), strip.Patches[1].GraphDValue.Values[25], 9);
			Assert.Equal(0.05 / 0.9, strip.Patches[1].RemissionValue.Values[25], 9);
			Assert.Equal(100.0, strip.Patches[0].LabValue.L, 6);
			Assert.True(strip.Patches[1].LabValue.a < 0);

			// Removing index 0 and then index 1 drops both CAL patches and leaves only the cyan
			// SD. Both then and on an empty strip, the correction is expected to report false.
			strip.Patches.RemoveAt(0);
			strip.Patches.RemoveAt(1);
			Assert.False(strip.CorrectPaperWhite());
			strip.Patches.Clear();
			Assert.False(strip.CorrectPaperWhite());
		}

		[Fact]
		public void CorrectPaperWhiteAveragesOnlyTheLightestCalPatches()
		{
			ColorBarMeasurement strip = PaperStrip(WhiteRefType.Absolute);
			strip.Patches.Add(Patch("CAL", 0, Ink(0)));
			// The added CAL patch reads 0.8 only in band 0, so the averaged paper there is (0.9 +
			// 0.8) / 2 = 0.85 while band 30 stays 0.9; the black CAL patch stays out of the
			// average.
			strip.Patches[3].RemissionValue.Values[0] = 0.8;
			strip.Patches[3].CMYK = new CMYK(0.2, 0.04, 0.04, 0.04);
			Assert.True(strip.CorrectPaperWhite());

			Assert.Equal(0.85, strip.PaperWhiteRemission.Values[0], 9);
			Assert.Equal(0.9, strip.PaperWhiteRemission.Values[30], 9);
			Assert.Equal(-Math.Log10(0.9), strip.PaperWhiteGraphD.Values[30], 9);
			// With an Absolute reference the paper is still found, but C stays 1.3 and the
			// remission stays 0.05.
			Assert.Equal(1.3, strip.Patches[1].CMYK.C, 9);
			Assert.Equal(0.05, strip.Patches[1].RemissionValue.Values[25], 9);
		}

		[Fact]
		public void CloneCopiesThePatches()
		{
			ColorBarMeasurement strip = Strip(2, 2);
			// Every change to the copy's first patch and to its patch list must leave the original
			// unchanged.
			ColorBarMeasurement copy = (ColorBarMeasurement)strip.Clone();
			ColorBarPatchMeasurement patch = copy.Patches[0];
			patch.CMYK.C = 2;
			patch.RemissionValue.Values[0] = 0;
			patch.GraphDValue.Values[0] = 3;
			patch.LabValue.L = 5;
			patch.Densities[0] = 4;
			copy.Patches.RemoveAt(1);

			ColorBarPatchMeasurement original = strip.Patches[0];
			Assert.Equal(2, strip.Patches.Count);
			Assert.Equal(0.0, original.CMYK.C);
			Assert.Equal(0.9, original.RemissionValue.Values[0]);
			Assert.NotEqual(3.0, original.GraphDValue.Values[0]);
			Assert.Equal(0.0, original.LabValue.L);
			Assert.Equal(0.0, original.Densities[0]);
		}
	}
}
