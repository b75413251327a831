using System;

namespace Zalterix.ColorLibrary
{
	// density filter of the CMYK values
	public enum FilterType
	{
		StatusE
	}
}
