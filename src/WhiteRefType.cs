using System;

namespace Zalterix.ColorLibrary
{
	// Absolute: measured against the instrument's white; PaperWhite: against the paper
	public enum WhiteRefType
	{
		Absolute,
		PaperWhite
	}
}
