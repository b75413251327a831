/*
 * Stores one color-bar patch's measurement in several forms (spectral remission, GraphD spectrum,
 * Lab, CMYK densities), together with its type, reference colors, width and position along the
 * bar. CalculateDensity picks one density from CMYK or from a single GraphD wavelength and
 * snapshots all four CMYK densities. Clone copies the measurement value objects, so a cloned patch
 * can be corrected without changing the source.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization.Formatters;

namespace Zalterix.ColorLibrary
{
	[Serializable]
	public class ColorBarPatchMeasurement : ICloneable
	{
        public int DensityChannel
        {
            get { return m_densityChannel; }
            set { m_densityChannel = value; }
        }
        /// <summary>
        /// Holds -1 until CalculateDensity records a channel.
        /// </summary>
        private int m_densityChannel = -1;

		// density value
        private double m_density;
        public double Density
        {
            get
            {
                return m_density;
            }
            set
            {
                m_density = value;
            }
        }

        private double[] m_densities = new double[4];
        public double[] Densities
        {
            get { return m_densities; }
            set { m_densities = value; }
        }
        
		/// <summary>
		/// Channels 1 to 4 select C, M, Y and K. A value from 400 to 700 is read as a wavelength
		/// and picks GraphD entry (channel-400)/10 with integer truncation, e.g. 555 gives index
		/// 15. Every other value, including 0 and -1, falls back to K.
		/// </summary>
		public void CalculateDensity(int densityChannel)
        {
            m_densityChannel = densityChannel;

            switch (densityChannel)
            {
                case 1:
                    m_density = m_cMYK.C;
                    break;
                case 2:
                    m_density = m_cMYK.M;
                    break;
                case 3:
					m_density = m_cMYK.Y;
                    break;
                case 4:
                    m_density = m_cMYK.K;
                    break;
                default:   // black..
                    if (densityChannel >= 400 && densityChannel <= 700)
                    {
                        int pos = (densityChannel - 400) / 10;
                        if (pos >= 0 && pos < 31)
                        {
                            m_density = m_graphDValue.Values[pos];
                        }
                    }
                    else
                    {
                        m_density = m_cMYK.K;
                    }
                    break;
            }

            // Refreshed on every call whatever the channel: C, M, Y and K at indices 0 to 3.
            m_densities[0] = m_cMYK.C;
            m_densities[1] = m_cMYK.M;
            m_densities[2] = m_cMYK.Y;
            m_densities[3] = m_cMYK.K;
        }

		// lab value
		private Lab m_labValue = new Lab();
		
		public Lab LabValue
		{
			get { return m_labValue; }
			set { m_labValue = value; }
		}

		// remission value
		private Remission m_remissionValue = new Remission();
		
		public Remission RemissionValue
		{
			get { return m_remissionValue; }
			set { m_remissionValue = value; }
		}
		
		// GraphDValue value
		private GraphD m_graphDValue = new GraphD();
		
		public GraphD GraphDValue
		{
			get { return m_graphDValue; }
			set { m_graphDValue = value; }
		}
		
		// CMYK value
		private CMYK m_cMYK = new CMYK();
		
		public CMYK CMYK
		{
			get { return m_cMYK; }
			set { m_cMYK = value; }
		}

		// type (NO, CAL, SD, DP)
		private string m_patchType;

        /// <summary>
        /// Patch (type) names:  CAL (calibration), DP (density patch), SD (Saturation dot), NO (no patch)
        /// </summary>
		public string PatchType
		{
			get { return m_patchType; }
			set { m_patchType = value; }
		}

		// width - set!
		// in [mm]
		private double m_patchWidth = 0;
		
		public double PatchWidth
		{
			get { return m_patchWidth; }
			set { m_patchWidth = value; }
		}
		
		// position - set!
		// in [mm] from beginning of measurement
		private double m_patchPosition = 0;
		
		public double PatchPosition
		{
			get { return m_patchPosition; }
			set { m_patchPosition = value; }
		}
		
        private double m_correlation = 0;
		public double Correlation
		{
			get { return m_correlation; }
			set { m_correlation = value; }
		}

		// which patch color is this?
		private int m_patchColor;
		
		/// <summary>
		/// 1-based index into the bar's PatchColorsRemission; 0 means no ink is assigned, and the
		/// matching code then skips the ink comparison.
		/// </summary>
		public int PatchColor
		{
			get { return m_patchColor; }
			set { m_patchColor = value; }
		}
		
		// colors - reference - measurement width
		private List<int> m_patchColors = new List<int>();

		/// <summary>
		/// For DP patches, CheckColorBar reads the entry at PatchColor-1 as the percent coverage.
		/// </summary>
		public List<int> PatchColors
		{
			get { return m_patchColors; }
			set { m_patchColors = value; }
		}

		#region ICloneable Members

		public object Clone()
		{
			// CMYK, GraphD, Lab, Remission and the Densities array are copied, but PatchColors is
			// still the original's list, so editing it affects both patches.
			ColorBarPatchMeasurement cb =  (ColorBarPatchMeasurement)MemberwiseClone();
			cb.CMYK = (CMYK)(this.CMYK.Clone());

			cb.Densities = new double[this.Densities.Length];
			Array.Copy(Densities, cb.Densities, Densities.Length);

			cb.GraphDValue = (GraphD)(this.GraphDValue.Clone());
			cb.LabValue = (Lab)(this.LabValue.Clone());
			cb.RemissionValue = (Remission)(this.RemissionValue.Clone());

			return cb;
		}
		#endregion

        public override string ToString()
        {
            // Without CMYK the default object text is returned; otherwise type, colors, CMYK to
            // two decimals and Lab to one decimal.
            if(m_cMYK == null)
            {                
                return base.ToString();
            }
            
            string str = "Type: " + m_patchType;

            if (this.m_patchColors != null)
            {
                str += "  Colors:";
                foreach (int i in this.m_patchColors)
                {
                    str += " " + i.ToString();
                }
            }

            str += "  Density:" + "  C: " + m_cMYK.C.ToString("f2") + "  M: " + m_cMYK.M.ToString("f2") + "  Y: " + m_cMYK.Y.ToString("f2") + "  K: " + m_cMYK.K.ToString("f2");
            str += "  Lab: " + m_labValue.L.ToString("f1") + " " + m_labValue.a.ToString("f1") + " " + m_labValue.b.ToString("f1");

            return str;

        }

		#region special inks

		private long m_inkID;

		public long InkID
		{
			get { return m_inkID; }
			set { m_inkID = value; }
		}
		
		private double m_inkZone;
		
		public double InkZone
		{
			get { return m_inkZone; }
			set { m_inkZone = value; }
		}

		/// <summary>
		/// Returns 0 when either GraphD is missing; otherwise the GraphD correlation of the two
		/// patches.
		/// </summary>
		private double CalculatePatchCorrelation(ColorBarPatchMeasurement patch)
		{
			if (this.GraphDValue == null || patch.GraphDValue == null)
			{
				return 0.0;
			}
			return this.GraphDValue.Correlation(patch.GraphDValue);
		}

		#endregion
	}
}
