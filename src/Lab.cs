/*
 * Holds one CIE L*a*b* colour with the white reference, illuminant and observer it was computed
 * for; RemissionToLab sets all six. Clone is a memberwise copy, and because every field is a value
 * type, the copy shares nothing with the original.
 */
using System;

namespace Zalterix.ColorLibrary
{
	/// <summary>
	/// CIE 1976 L*a*b* value.
	/// </summary>
	[Serializable]
	public class Lab : ICloneable
	{
		private double m_l;

		public double L
		{
			get { return m_l; }
			set { m_l = value; }
		}

		private double m_a;

		public double a
		{
			get { return m_a; }
			set { m_a = value; }
		}

		private double m_b;

		public double b
		{
			get { return m_b; }
			set { m_b = value; }
		}

		private WhiteRefType m_reference;

		public WhiteRefType Reference
		{
			get { return m_reference; }
			set { m_reference = value; }
		}

		private IlluminantType m_illuminant;

		public IlluminantType Illuminant
		{
			get { return m_illuminant; }
			set { m_illuminant = value; }
		}

		private ObserverType m_observer;

		public ObserverType Observer
		{
			get { return m_observer; }
			set { m_observer = value; }
		}

		#region ICloneable Members

		public object Clone()
		{
			return MemberwiseClone();
		}
		#endregion
	}
}
