/*
 * Checks that GetContentList returns the keys of Values as strings in the order added, with the
 * number 7 as "7", and returns null when Values is null. Also checks that the assembly carries
 * exactly one AddAssemblyToExceptionReports attribute.
 */
using System;
using System.Collections.Generic;

using Xunit;
using Zalterix.ColorLibrary;

[assembly: AddAssemblyToExceptionReports]

namespace Zalterix.ColorLibrary.Tests
{
	public class MeasurementTests
	{
		[Fact]
		public void GetContentListGivesTheKeys()
		{
			Measurement m = new Measurement();
			m.Values.Add("Density", 1.2);
			m.Values.Add(7, "seven");
			Assert.Equal(new List<string>(new string[] { "Density", "7" }), m.GetContentList());

			m.Values = null;
			Assert.Null(m.GetContentList());
		}

		[Fact]
		public void AssemblyMarkerIsFound()
		{
			object[] found = typeof(MeasurementTests).Assembly.GetCustomAttributes(
				typeof(AddAssemblyToExceptionReportsAttribute), false);
			Assert.Single(found);
		}
	}
}
