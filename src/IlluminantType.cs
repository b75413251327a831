/*
 * Light source recorded on a Lab value; D50 is its only member.
 */
using System;

namespace Zalterix.ColorLibrary
{
	public enum IlluminantType
	{
		D50
	}
}
