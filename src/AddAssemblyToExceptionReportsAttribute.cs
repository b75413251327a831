/*
 * Marker attribute that can be applied only to an assembly and carries no data.
 */
using System;

using ICSharpCode.Core;

namespace Zalterix.ColorLibrary
{
	[AttributeUsage(AttributeTargets.Assembly)]
	public class AddAssemblyToExceptionReportsAttribute : Attribute
	{
		public AddAssemblyToExceptionReportsAttribute()
		{
		}
	}
}
