// Part of the stand-ins: reads their tab-separated data, skipping empty lines and comments (#).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ellemex.License
{
	internal static class DataFile
	{
		/// <summary>
		/// Rows of a data file embedded in this assembly
		/// </summary>
		public static IEnumerable<string[]> Read(string resourceName)
		{
			using (Stream stream = typeof(DataFile).Assembly.GetManifestResourceStream(resourceName))
			{
				return Parse(new StreamReader(stream));
			}
		}

		public static IEnumerable<string[]> Parse(TextReader reader)
		{
			List<string[]> rows = new List<string[]>();
			for (string line; (line = reader.ReadLine()) != null; )
			{
				if (line.Trim().Length > 0 && !line.StartsWith("#", StringComparison.Ordinal))
				{
					rows.Add(line.Split('\t'));
				}
			}
			return rows;
		}
	}
}
