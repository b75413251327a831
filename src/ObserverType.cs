/*
 * Standard observer recorded on a Lab value; TwoDegree is its only member.
 */
using System;

namespace Zalterix.ColorLibrary
{
	public enum ObserverType
	{
		TwoDegree
	}
}
