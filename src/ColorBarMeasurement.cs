/*
 * Holds one measured color bar as an ordered list of patch measurements, with geometry in
 * millimetres, zone layout and paper-white data, and aligns it against a reference color bar.
 * MatchColorBar runs MatchColorBarWithNoPatchList with patch-type lists of decreasing strictness;
 * each pass scores every cyclic offset into the reference and sets first/last patch, zones and
 * positions from the winner. CheckColorBar then copies reference colors and types onto the
 * measured patches and forces weak ones to NO. CorrectPaperWhite averages light CAL patches into a
 * paper white and, for paper-white-referenced data, removes it from every patch.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization.Formatters;

using Base;
using ICSharpCode.Core;

namespace Zalterix.ColorLibrary
{
	[Serializable]
	public class ColorBarMeasurement : ICloneable
	{
		/// <summary>
		/// Stamps the creation time and starts with an empty patch list. A PaperDensThreshold
		/// property replaces the 0.2 default of m_maxDens only when it is non-empty and parses as a
		/// number; otherwise the default stays.
		/// </summary>
		public ColorBarMeasurement()
		{
			m_measurementTime = DateTime.Now;
			m_patches = new List<ColorBarPatchMeasurement>();

			// onetime checks ... 
			string thresh = PropertyService.Get("PaperDensThreshold");
			if (thresh != "")
			{
				double val = 0;
				if (double.TryParse(thresh, System.Globalization.NumberStyles.Any, ValueParser.EnglishCultureInfo, out val))
				{
					m_maxDens = val;
				}
			}
		}

		private DateTime m_measurementTime;

		public DateTime MeasurementTime
		{
			get { return m_measurementTime; }
			set { m_measurementTime = value; }
		}

		// in [mm]
		private double m_patchWidth;

		public double PatchWidth
		{
			get { return m_patchWidth; }
			set { m_patchWidth = value; }
		}

		// in [mm]
		private double m_patchHeight;

		public double PatchHeight
		{
			get { return m_patchHeight; }
			set { m_patchHeight = value; }
		}

		/// <summary>
		/// Correlation below which CheckColorBar sets a non-CAL patch to NO, unless
		/// SkipNoFieldCheck is true.
		/// </summary>
		private double m_minCorrelation = 0.9;
		
		public double MinCorrelation
		{
			get { return m_minCorrelation; }
			set { m_minCorrelation = value; }
		}
		
		/// <summary>
		/// When true, CheckColorBar skips both the correlation test and the weak-signal test that
		/// turn patches into NO.
		/// </summary>
		private bool m_noFieldCheck = false;

		public bool SkipNoFieldCheck
		{
			get { return m_noFieldCheck; }
			set { m_noFieldCheck = value; }
		}

		// minimum density of a patch to count as printed
		private double m_maxDens = 0.2;

		// in [mm]
		private double m_measurementWidth;

		public double MeasurementWidth
		{
			get
			{
				// Reading recomputes the width from the patch list, so a value given to the setter
				// is replaced on the next read; the read also rewrites every patch's width and
				// position.
				UpdatePatchPositions();
				return m_measurementWidth; 
			}
			set { m_measurementWidth = value; }
		}

		// in [mm] from end of paper
		private double m_firstPatchPosition;

		public double FirstPatchPosition
		{
			get { return m_firstPatchPosition; }
			set { m_firstPatchPosition = value; }
		}
		
		/// <summary>
		/// 1-based start of the measured patches within the reference bar, wrapped into the bar's
		/// length by MatchColorBarWithNoPatchList.
		/// </summary>
		private int m_firstPatch;

		public int FirstPatch
		{
			get { return m_firstPatch; }
			set { m_firstPatch = value; }
		}
		
		/// <summary>
		/// Computed from the unwrapped first patch plus the patch count minus one, so it can exceed
		/// the reference bar length.
		/// </summary>
		private int m_lastPatch;

		public int LastPatch
		{
			get { return m_lastPatch; }
			set { m_lastPatch = value; }
		}
		
		/// <summary>
		/// First and last ink zone covered, derived from patch positions divided by ZoneWidth at
		/// the end of MatchColorBarWithNoPatchList.
		/// </summary>
		private int m_firstZone;

		public int FirstZone
		{
			get { return m_firstZone; }
			set { m_firstZone = value; }
		}
		
		private int m_lastZone;

		public int LastZone
		{
			get { return m_lastZone; }
			set { m_lastZone = value; }
		}

		/// <summary>
		/// Must be in the same unit as PatchWidth, since the zone math divides one by the other;
		/// matching copies it from the reference bar.
		/// </summary>
		private double m_zoneWidth;
		
		public double ZoneWidth
		{
			get { return m_zoneWidth; }
			set { m_zoneWidth = value; }
		}
		
		private int m_noOfColors;
		
		public int NoOfColors
		{
			get { return m_noOfColors; }
			set { m_noOfColors = value; }
		}

		private int m_noOfColorsUsed;
		
		public int NoOfColorsUsed
		{
			get { return m_noOfColorsUsed; }
			set { m_noOfColorsUsed = value; }
		}

		// AdColor colors used
		private List<Remission> m_patchColorsRemission;

		/// <summary>
		/// Per-ink reference spectra indexed from 0, while a patch's PatchColor counts from 1, so
		/// PatchColor n refers to entry n-1. Null entries are skipped by every loop that reads
		/// them.
		/// </summary>
		public List<Remission> PatchColorsRemission
		{
			get { return m_patchColorsRemission; }
			set { m_patchColorsRemission = value; }
		}
		
		private List<ColorBarPatchMeasurement> m_patches;

		public List<ColorBarPatchMeasurement> Patches
		{
			get { return m_patches; }
			set { m_patches = value; }
		}

		// Paper white measurement from polfilter colorbar !
		private GraphD m_paperWhiteGraphD = null;

		/// <summary>
		/// Set by CorrectPaperWhite to the averaged CAL spectrum, or null when no paper white could
		/// be found.
		/// </summary>
		public GraphD PaperWhiteGraphD
		{
			get { return m_paperWhiteGraphD; }
			set { m_paperWhiteGraphD = value; }
		}

        private Remission m_paperWhiteRemission = null;
		
		public Remission PaperWhiteRemission
		{
			get { return m_paperWhiteRemission; }
			set { m_paperWhiteRemission = value; }
		}
		
		/// <summary>
		/// Lays the patches end to end from m_firstPatchPosition with the common width. Example:
		/// start 6 mm, width 6 mm, three patches give positions 6, 12 and 18 and a measurement
		/// width of 24 mm, the end of the last patch rather than the span.
		/// </summary>
		public void UpdatePatchPositions()
		{
			double pos = m_firstPatchPosition;
			foreach (ColorBarPatchMeasurement p in m_patches)
			{
				p.PatchWidth = m_patchWidth;
				p.PatchPosition = pos;
				
				pos += m_patchWidth;
			}

			// update measurement width
			m_measurementWidth = pos;
		}

		//
		// Paper white slope
		//
		private CMYK m_slopeCYMK = new CMYK(1, 1, 1, 1);

		public CMYK SlopeCYMK
		{
			get { return m_slopeCYMK; }
			set { m_slopeCYMK = value; }
		}

		//
		// Field color bar etc.
		//
		private bool m_IsFullArea;

		/// <summary>
		/// When true, CheckColorBar sets every patch to NO, whatever its correlation or reference
		/// type.
		/// </summary>
		public bool IsFullArea
		{
			get { return m_IsFullArea; }
			set { m_IsFullArea = value; }
		}

		// 
		// Algorithm positions the color bar based on type of patch
		// Priority: CAL Patches and 1st and last NO patch should be on exposed color bar
		//
		public double MatchColorBar(ColorBarMeasurement cb, int noPatchesColorBar, GraphD paperWhite, 
			out int firstPatch, out int noOfPatches)
		{
			// The first pass scores with CAL and NO patches; if its score fails
			// MatchColorBarIsValid, NO patches are dropped and matching is retried. Each pass
			// rewrites patch types through CheckColorBar and may remove leading NO patches, so a
			// retry runs on the patch list the previous pass left, and the out values and geometry
			// are those of the last pass.
			List<string> considerPatchList = new List<string>();
			considerPatchList.Add("CAL"); 
			considerPatchList.Add("NO");

			// DP patches join the reference set only for bars with fewer than three colors in use.
			if (cb.NoOfColorsUsed < 3)
			{
				considerPatchList.Add("DP");
			}

			double result = MatchColorBarWithNoPatchList(
				cb, noPatchesColorBar, considerPatchList, paperWhite,
				out firstPatch, out noOfPatches);

			if (!MatchColorBarIsValid(result))
			{
				considerPatchList.Clear();
				considerPatchList.Add("CAL");

				if (cb.NoOfColorsUsed < 3)
				{
					considerPatchList.Add("DP");
				}

				result = MatchColorBarWithNoPatchList(
					cb, noPatchesColorBar, considerPatchList, paperWhite,
					out firstPatch, out noOfPatches);

				if (!MatchColorBarIsValid(result))
				{
					result = MatchColorBarWithNoPatchList(
						cb, noPatchesColorBar, considerPatchList, paperWhite,
						out firstPatch, out noOfPatches);
				}
			}

			return result;
		}

		public bool MatchColorBarIsValid(double correlation)
		{
			// The score is 1 minus the flagged fraction of the best offset, so acceptance needs
			// fewer than 30 % flagged: 10 considered patches with 2 flagged give 0.8 and pass,
			// with 3 flagged give 0.7 and fail.
			return correlation > 0.7;
		}

		private double MatchColorBarWithNoPatchList(ColorBarMeasurement cb, int noPatchesColorBar,
			List<string> considerPatchList, GraphD paperWhite,
			out int firstPatch, out int noOfPatches)
		{
			// Tries every cyclic offset of the measured patches into the reference bar, summing
			// per-patch correlations into correlation and counting considered and flagged patches.
			// The offset with the highest mean wins if more than 60 % of its typed patches were
			// considered. If no offset qualifies, maxOkCorrelation stays 1, firstPatch stays 1 and
			// the returned score is 0.
			double maxCorrelation = 0;
			double maxOkCorrelation = 1;
			firstPatch = 1;
			// noOfPatches is the measured count before any leading NO patches are removed further
			// down.
			noOfPatches = Patches.Count;
			// The reference zone width is kept for the zone calculation after the offset search.
			m_zoneWidth = cb.ZoneWidth;

			for (int cbpos = 0; cbpos < cb.Patches.Count; cbpos++)
			{
				// Compare k-values of paper white with graphD of...
				// -> CAL (and DP if need be)

				double correlation = 0;
				double correlationOk = 0;
				double considerPatch = 0;
				double considerPatchOk = 0;
				double noOfTypedPatches = 0;

				GraphD[] measuredGraphDList = new GraphD[this.Patches.Count];
				for (int i = 0; i < measuredGraphDList.Length; i++)
				{
					measuredGraphDList[i] = ColorTransform.RemissionToGraphD(this.Patches[i].RemissionValue);
				}


				GraphD[] graphDList = new GraphD[cb.Patches.Count];
				for (int i = 0; i < cb.Patches.Count; i++)
				{
					graphDList[i] = ColorTransform.RemissionToGraphD(cb.Patches[i].RemissionValue);
				}


				// Sized to PatchColorsRemission when present; null remission entries leave null
				// slots, which later loops skip through the same null check.
				GraphD[] cbGraphDColors = new GraphD[cb.Patches.Count];
				if (cb.PatchColorsRemission != null)
				{
					cbGraphDColors = new GraphD[cb.PatchColorsRemission.Count];
					for (int i = 0; i < cb.PatchColorsRemission.Count; i++)
					{
						if (cb.PatchColorsRemission[i] != null)
						{
							cbGraphDColors[i] = ColorTransform.RemissionToGraphD(cb.PatchColorsRemission[i]);
						}
					}
				}

				
				for (int patchPos = 0; patchPos < Patches.Count; patchPos++)
				{
					// Wraps around the reference bar: with 20 reference patches, offset 18 and
					// measured patch 3 read reference patch (18+3)%20 = 1.
					int cbNextPos = (cbpos + patchPos) % cb.Patches.Count;
					ColorBarPatchMeasurement cbMeasPatch = cb.Patches[cbNextPos];
					GraphD cbGraphD = graphDList[cbNextPos];

					#region take advantage of advanced color bars

					// Take SD patch type if user has used it!
					if (cbMeasPatch.PatchType == "SD" || 
						cbMeasPatch.PatchType == "DP" ||
						cbMeasPatch.PatchType == "SD0" ||
						cbMeasPatch.PatchType == "SD90")
					{
						// SD, DP, SD0 and SD90 reference patches always count as typed. With ink
						// spectra and a named ink, a measured patch whose closest ink equals
						// PatchColor adds a full 1; otherwise its correlation with the reference
						// patch is added and values below 0.9 are flagged. With ink spectra but
						// PatchColor 0, the patch counts as typed and adds nothing.
						noOfTypedPatches++;

						// Determine color correlation as most values for this -> most identical colors
						if (cb.PatchColorsRemission != null)
						{
							if (cbMeasPatch.PatchColor != 0)
							{
								// If every ink entry is null, bestColorIndex stays 0, which
								// matches PatchColor 1.
								int bestColorIndex = 0;
								double bestCorrelation = -1;
								for (int i = 0; i < cb.PatchColorsRemission.Count; i++)
								{
									if (cb.PatchColorsRemission[i] != null)
									{
										double correlationPatchColor = measuredGraphDList[patchPos].Correlation(
											cbGraphDColors[i]);
										if (correlationPatchColor > bestCorrelation)
										{
											bestCorrelation = correlationPatchColor;
											bestColorIndex = i;
										}
									}
								}

								// bestColorIndex counts from 0 and PatchColor from 1, hence the
								// +1.
								if (bestColorIndex + 1 == cbMeasPatch.PatchColor)
								{
									correlation ++;
									considerPatch ++;
								}
								else
								{
									// apply also DP correlation for other colors!
									double dpcorr = measuredGraphDList[patchPos].Correlation(cbGraphD);
									correlation += dpcorr;
									considerPatch++;
									if (dpcorr < 0.9)
									{
										considerPatchOk++;
									}
								}
							}
						}
						else
						{
							double dpcorr = measuredGraphDList[patchPos].Correlation(cbGraphD);
							correlation += dpcorr;
							considerPatch++;
							if (dpcorr < 0.9)
							{
								considerPatchOk++;
							}
						}
					}
					#endregion 

					if (considerPatchList.Contains(cbMeasPatch.PatchType))
					{
						// A DP patch is counted twice when DP is in considerPatchList: once in the
						// block above and once here.
						noOfTypedPatches++;

						// Determine color correlation as most values for this -> most identical colors
						double bestCorrelation = -1;
						// Without ink spectra no colour matches, so the patch counts as a mismatch.
						for (int i = 0; cb.PatchColorsRemission != null && i < cb.PatchColorsRemission.Count; i++)
						{
							if (cb.PatchColorsRemission[i] != null)
							{
								double correlationPatchColor = measuredGraphDList[patchPos].Correlation(
									cbGraphDColors[i]);

								// For DP, every ink that correlates worse than paper white flags
								// the patch and subtracts 1, so one patch can be flagged several
								// times. bestCorrelation is never raised for DP, so DP always
								// takes the else branch below.
								if (cbMeasPatch.PatchType == "DP")
								{
									double correlationPaperWhite = measuredGraphDList[patchPos].Correlation(paperWhite);
									if (correlationPatchColor < correlationPaperWhite)
									{
										considerPatchOk++;

										// disregard also paper white patch
										correlation --;
									}
								}
								else
								{
									if (correlationPatchColor > bestCorrelation)
									{
										bestCorrelation = correlationPatchColor;
									}
								}
							}
						}


						// A patch resembling an ink above 0.95 and denser than m_maxDens is
						// flagged and adds 0; any other patch adds a full 1 to the correlation
						// sum.
						double minCorrelation = 0.95;
						if (bestCorrelation > minCorrelation &&
							measuredGraphDList[patchPos].MaxDensity() > m_maxDens)
						{
							considerPatch ++;
							considerPatchOk++;
						}
						else
						{
							considerPatch++;

							correlation++;
						}
					}
				}

				// Example: 10 considered patches summing to 8.5 with 2 flagged give mean 0.85 and
				// flagged ratio 0.2. This offset replaces the best only if 0.85 is strictly
				// higher, so ties keep the earlier offset, and only if 10 exceeds 0.6 times the
				// typed count.
				if (considerPatch > 0)
				{
					correlation /= considerPatch;
					correlationOk = considerPatchOk / considerPatch;

					if (correlation > maxCorrelation &&
						considerPatch > noOfTypedPatches * 0.6)
					{
						maxCorrelation = correlation;
						maxOkCorrelation = correlationOk;
						// firstPatch counts from 1 while cbpos counts from 0.
						firstPatch = cbpos + 1;
					}
				}
			}

			// Take care of measurement width (color bar length)
			m_firstPatch = 1 + ((firstPatch - 1) % noPatchesColorBar);
			// The wrap above maps firstPatch into 1..noPatchesColorBar, e.g. with 40 reference
			// patches firstPatch 43 gives 3; noPatchesColorBar must be non-zero or the modulo
			// throws. A result equal to noPatchesColorBar resets both the field and the out value
			// to 1.
			if (m_firstPatch == noPatchesColorBar)
			{
				m_firstPatch = 1;
				firstPatch = 1;
			}

			m_lastPatch = firstPatch + m_patches.Count - 1;
			// Example: m_firstPatch 3 with 6 mm patches puts the first patch at 18 mm, one patch
			// width more than the (m_firstPatch - 1) used for zones below.
			m_firstPatchPosition = (m_firstPatch) * m_patchWidth;

			UpdatePatchPositions();

			// Example: m_firstPatch 3, patch width 6 mm, zone width 32.5 mm give (3-1)*6/32.5+1 =
			// 1.369, rounded to 1.4, floored to zone 1. Rounding to one decimal first lets 2.96
			// become zone 3 instead of 2.
			double zonePos =
				(m_firstPatch - 1) *
				m_patchWidth /
				m_zoneWidth + 1;
			zonePos = Math.Round(zonePos, 1);  // we allow for 1 decimal rounding
			// can be 1.1 or 1.2
			zonePos = Math.Floor(zonePos);

			// Example with 10 patches: (3-1+10)*6/32.5 = 2.215, rounded to 2.2, ceiling 3.
			// Rounding first keeps 3.02 at zone 3 instead of 4.
			double zonePosEnd =
				(m_firstPatch - 1 + m_patches.Count) *
				m_patchWidth /
				m_zoneWidth;
			zonePosEnd = Math.Round(zonePosEnd, 1);
			zonePosEnd = Math.Ceiling(zonePosEnd);

			m_firstZone = (int)zonePos;
			m_lastZone = (int)zonePosEnd;

			// check transitions
			// Check patch types and that we really have patches..
			CheckColorBar(cb, paperWhite);

			// Remove all patches at the beginning that are of type
			// "NO". They are possibly caused by regmarks!
			int offSetPatch = 0;
			// Leading NO patches, as typed by CheckColorBar just before, are dropped, and
			// firstPatch advances by one for each, so the geometry below describes the shortened
			// list.
			for (int i = 0; i < Patches.Count; i++)
			{
				if (Patches[i].PatchType == "NO")
				{
					firstPatch = firstPatch + 1;
					offSetPatch ++;
				}
				else
				{
					break;
				}
			}

			if (offSetPatch > 0)
			{
				Patches.RemoveRange(0, offSetPatch);
			}
			
			// Take care of measurement width (color bar length)
			m_firstPatch = 1 + ((firstPatch - 1) % noPatchesColorBar);
			// Same wrap, reset and zone math as above, now applied to the shifted firstPatch and
			// the trimmed list.
			if (m_firstPatch == noPatchesColorBar)
			{
				m_firstPatch = 1;
				firstPatch = 1;
			}
			
			m_lastPatch = firstPatch + m_patches.Count - 1;
			m_firstPatchPosition = (m_firstPatch) * m_patchWidth;
			
			UpdatePatchPositions();
			
			zonePos =
				(m_firstPatch - 1) *
				m_patchWidth /
				m_zoneWidth + 1;
			zonePos = Math.Round(zonePos, 1);  // we allow for 1 decimal rounding
			// can be 1.1 or 1.2
			zonePos = Math.Floor(zonePos);
			
			zonePosEnd =
				(m_firstPatch - 1 + m_patches.Count) *
				m_patchWidth /
				m_zoneWidth;
			zonePosEnd = Math.Round(zonePosEnd, 1);
			zonePosEnd = Math.Ceiling(zonePosEnd);
			
			m_firstZone = (int)zonePos;
			m_lastZone = (int)zonePosEnd;

			// This is the value MatchColorBarIsValid tests: 1 minus the flagged ratio of the
			// winning offset.
			return (1.0 - maxOkCorrelation);
		}

		//
		// Paper
		//
		public bool CorrectPaperWhite()
		{
			// Clears any earlier paper white, then averages the light CAL patches into a
			// paper-white GraphD, Remission and CMYK. Returns false, with both paper-white
			// properties null, when there are no patches, no CAL patches or none pass the density
			// filter. Depending on the first patch's reference types, it then corrects every patch
			// in place.
			m_paperWhiteGraphD = null;
			m_paperWhiteRemission = null;

			if (m_patches == null || m_patches.Count == 0)
			{
				return false;
			}

			List<int> paperPatches = new List<int>();
			List<GraphD> paperPatchesGraphD = new List<GraphD>();
			List<Remission> paperPatchesRemission = new List<Remission>();
			List<CMYK> paperPatchesCMYK = new List<CMYK>();

			GraphD totalGraphD = new GraphD();
			Remission totalRemission = new Remission();
			CMYK totalCMYK = new CMYK();

			// Some sanity and uniqueness checks
			//
			double paperDensThreshold = double.MaxValue;
			// paperDensThreshold ends as the lowest CAL density against an all-zero CMYK; starting
			// at double.MaxValue lets the first CAL patch set it.
			CMYK cmykZero = new CMYK();
			for (int i = 0; i < m_patches.Count; i++)
			{
				if (m_patches[i].PatchType == "CAL") // patch type ok..
				{
					paperPatches.Add(i);
					paperPatchesGraphD.Add((GraphD)m_patches[i].GraphDValue.Clone());
					paperPatchesRemission.Add((Remission)m_patches[i].RemissionValue.Clone());
					paperPatchesCMYK.Add((CMYK)m_patches[i].CMYK.Clone());

					double dens = m_patches[i].CMYK.DensityCorrelation(cmykZero);
					paperDensThreshold = Math.Min(paperDensThreshold, dens);
				}
			}

			if (paperPatches.Count == 0)
			{
				return false;
			}

			// Only average the CAL patches within 0.4 of the lightest one
			int usedPatches = 0;
			for (int i = 0; i < paperPatches.Count; i++)
			{
				double dens = m_patches[paperPatches[i]].CMYK.DensityCorrelation(cmykZero);

				// Example: CAL densities 0.05, 0.30 and 0.60 give a threshold of 0.05, so only the
				// first two, below 0.45, are averaged. The lightest CAL patch always passes.
				if (dens < paperDensThreshold + 0.4)
				{
					// The Polfilter, Reference and Filter settings of the totals end as those of
					// the last averaged patch.
					totalGraphD.Polfilter = m_patches[paperPatches[i]].GraphDValue.Polfilter;
					totalGraphD.Reference = m_patches[paperPatches[i]].GraphDValue.Reference;

					totalRemission.Polfilter = m_patches[paperPatches[i]].RemissionValue.Polfilter;
					totalRemission.Reference = m_patches[paperPatches[i]].RemissionValue.Reference;

					// These loops assume every spectrum holds at least 31 values.
					for (int j = 0; j < 31; j++)
					{
						totalGraphD.Values[j] += m_patches[paperPatches[i]].GraphDValue.Values[j];
						totalRemission.Values[j] += m_patches[paperPatches[i]].RemissionValue.Values[j];
					}

					totalCMYK.Polfilter = m_patches[paperPatches[i]].CMYK.Polfilter;
					totalCMYK.Reference = m_patches[paperPatches[i]].CMYK.Reference;
					totalCMYK.Filter = m_patches[paperPatches[i]].CMYK.Filter;

					totalCMYK.C += m_patches[paperPatches[i]].CMYK.C;
					totalCMYK.M += m_patches[paperPatches[i]].CMYK.M;
					totalCMYK.Y += m_patches[paperPatches[i]].CMYK.Y;
					totalCMYK.K += m_patches[paperPatches[i]].CMYK.K;

					usedPatches ++;
				}
			}
			
			if (usedPatches == 0)
			{
				return false;
			}

			// Establish paper white graphD
			for (int i = 0; i < 31; i++)
			{
				totalGraphD.Values[i] /= usedPatches;
				totalRemission.Values[i] /= usedPatches;
			}

			totalCMYK.C /= usedPatches;
			totalCMYK.M /= usedPatches;
			totalCMYK.Y /= usedPatches;
			totalCMYK.K /= usedPatches;
			
			m_paperWhiteGraphD = totalGraphD;
			m_paperWhiteRemission = totalRemission;

			// Correct the whole density / graphD / remission stuff.. assuming the paper has been "measurement white"
			bool okToCalibrate = false;
			// Only patch 0's CMYK reference decides this for all patches. When it is paper white,
			// the averaged GraphD and CMYK are subtracted from every patch, including the CAL
			// patches themselves, so the paper itself averages to about zero.
			if (m_patches[0].CMYK != null && m_patches[0].CMYK.Reference == WhiteRefType.PaperWhite)
			{
				if (totalGraphD == null)
				{
					return false;
				}
				
				for (int i = 0; i < m_patches.Count; i++)
				{
					for (int j = 0; j < 31; j++)
					{
						m_patches[i].GraphDValue.Values[j] -= totalGraphD.Values[j];

						okToCalibrate |= (Math.Abs(totalGraphD.Values[j]) > 0.03);
					}

					m_patches[i].CMYK.C -= totalCMYK.C;
					m_patches[i].CMYK.M -= totalCMYK.M;
					m_patches[i].CMYK.Y -= totalCMYK.Y;
					m_patches[i].CMYK.K -= totalCMYK.K;
				}
			}
			
			// We assume, this is REALLY measurement white, but the user has assumed something else ;-)
			if (m_patches[0].LabValue != null && m_patches[0].LabValue.Reference == WhiteRefType.PaperWhite)
			{
				if (totalRemission == null)
				{
					return false;
				}
				
				// Each channel is divided by the averaged paper remission, and zero channels are
				// left alone; e.g. a patch value 0.45 over paper 0.90 becomes 0.5.
				for (int i = 0; i < m_patches.Count; i++)
				{
					for (int j = 0; j < 31; j++)
					{
						if (totalRemission.Values[j] != 0)
						{
							m_patches[i].RemissionValue.Values[j] /= totalRemission.Values[j];
						}
					}
				}
				
				// Now update the Lab values correspondingly
				IlluminantType iType = m_patches[0].LabValue.Illuminant;
				ObserverType oType = m_patches[0].LabValue.Observer;

				// Lab is rebuilt from the rescaled spectra with patch 0's illuminant and observer
				// for every patch.
				for (int i = 0; i < m_patches.Count; i++)
				{
					m_patches[i].LabValue = ColorTransform.RemissionToLab(
						m_patches[i].RemissionValue, iType, oType);
				}
			}

			// True once a paper white is found, whether or not either correction branch ran.
			return true;
		}

		// Last check if this is really paper though!!!
		// We filter away all patches that have the same color as the slopes in the
		// remaining measured colorbar
		// ..first find first and last patch that is similar to paper white
		public void CheckColorBar(ColorBarMeasurement cb, GraphD paperWhite)
		{
			// Pairs each measured patch with the reference patch at the same cyclic offset from
			// m_firstPatch, so that field must already be set by matching. Colors come from the
			// reference, and the type is taken from the reference or forced to NO.
			for (int i = 0; i < Patches.Count; i++)
			{
				int cbNextPos = (m_firstPatch - 1 + i) % cb.Patches.Count;
				ColorBarPatchMeasurement cbPatch = cb.Patches[cbNextPos];

				// A new list, so later edits to one patch's PatchColors do not reach the reference
				// patch.
				Patches[i].PatchColors = new List<int>(cbPatch.PatchColors);
				Patches[i].PatchColor = cbPatch.PatchColor;

				// Only consider color patches
				if (cbPatch.PatchType != "NO")
				{
					// Only color ones that do not look like paper white at all!
					GraphD gBalanced = ColorTransform.RemissionToGraphD(Patches[i].RemissionValue);
					GraphD gPattern = ColorTransform.RemissionToGraphD(cbPatch.RemissionValue);

					if (paperWhite != null)
					{
						gBalanced -= paperWhite; // disregard asymmetric paper!
					}

					double corr = gBalanced.Correlation(gPattern);
					Console.WriteLine("Patch Corr: " + corr);

					// A non-CAL patch whose paper-corrected spectrum correlates below
					// MinCorrelation with its reference becomes NO; CAL patches pass this test
					// whatever their correlation.
					if ((!SkipNoFieldCheck && 
						corr < m_minCorrelation && 
						cbPatch.PatchType != "CAL") || 
						IsFullArea)
					{
						Patches[i].PatchType = "NO";
						System.Diagnostics.Debug.WriteLine("########## NO - Patch set");
					}
					else
					{
						// "Verify" patch type given the sheet measurement
						Patches[i].PatchType = cbPatch.PatchType;

						// Expected coverage of the patch in percent
						double expectedCoverage = 100.0;
						if (cbPatch.PatchType == "SD")
						{
							expectedCoverage = 100.0;
						}
						if (cbPatch.PatchType == "DP" && cbPatch.PatchColor != 0)
						{
							// For DP the expected coverage is the reference PatchColors entry at
							// the 1-based PatchColor; without a PatchColor it stays 100.
							expectedCoverage = cbPatch.PatchColors[cbPatch.PatchColor - 1];
						}
						if (cbPatch.PatchType == "SD0" || cbPatch.PatchType == "SD90")
						{
							expectedCoverage = 50;
						}

						// Determine expected signal in colorunits
						double signalPatch = 0;
						// If the reference has no positive density, the signal stays 0 and only a
						// negative measured density fails the test below.
						double cbMaxDens = ColorTransform.RemissionToGraphD(cbPatch.RemissionValue).MaxDensity();
						double thisMaxDens = ColorTransform.RemissionToGraphD(Patches[i].RemissionValue).MaxDensity();
						if (cbMaxDens > 0)
						{
							// Expected density for a partial coverage: -log10(1 - a(1 -
							// 10^-Dmax)). Example: reference maximum 1.0 at 50 % coverage gives
							// -log10(1 - 0.5*0.9) = 0.26; at 100 % it equals Dmax.
							signalPatch = -Math.Log10(1 - expectedCoverage / 100 * (1 - Math.Pow(10, -cbMaxDens)));
						}

						// SD and DP patches with a measured peak below a tenth of the expected
						// signal become NO; SD0 and SD90 keep their type. With a reference of 1.0
						// at full coverage, a peak under 0.1 fails.
						if (!SkipNoFieldCheck && thisMaxDens < 0.1 * signalPatch)
						{
							if (cbPatch.PatchType == "SD" || cbPatch.PatchType == "DP")
							{
								Patches[i].PatchType = "NO";
								System.Diagnostics.Debug.WriteLine("########## NO - Patch set");
							}
						}
					}
				}
				else
				{
					// A block of patch no's are filtered
					Patches[i].PatchType = "NO";
					System.Diagnostics.Debug.WriteLine("########## NO - Patch set");
				}
			}
		}

		#region ICloneable Members

		public object Clone()
		{
			// The memberwise copy is shallow, so only the patch list is rebuilt with cloned
			// patches; PatchColorsRemission, the paper-white objects and SlopeCYMK stay shared
			// with the original.
			ColorBarMeasurement cb = (ColorBarMeasurement)MemberwiseClone();
			cb.Patches = new List<ColorBarPatchMeasurement>();
			foreach (ColorBarPatchMeasurement patch in this.Patches)
			{
				cb.Patches.Add((ColorBarPatchMeasurement)patch.Clone());
			}

			return cb;
		}
		#endregion
	}
}
