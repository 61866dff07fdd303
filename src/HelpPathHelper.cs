/*
 * Builds the path of a localized help file from a sanitized base name, a folder, a culture and an
 * extension, and returns it only if that file exists. The constructor strips forbidden characters
 * once, and GetHelpFilePath reuses the result on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.IO;
using Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.Policy
{
    internal class HelpPathHelper
    {
		private string helpNameBase;

		public HelpPathHelper(string nameBase)
		{
			Logger.DebugFormat("Constructing help name base from {0}", nameBase);
			//replace characters not allowed in file name
			StringBuilder sb = new StringBuilder();
			List<char> toreplace = new List<char>() { '"', '*', ':', '<', '>', '?', '\\', '/', '|' };
			// Covers the control characters, codes 0 to 31.
			for (int c = 0; c < 32; c++)
			{
				toreplace.Add((char)c);
			}
			toreplace.Add(' ');
			char[] replace = toreplace.ToArray();
			int i = 0;
			// Copies each run between forbidden characters and skips the character itself, so "My
			// App:Help" becomes "MyAppHelp".
			for (int j; i < nameBase.Length; i = j+1)
			{
				j = nameBase.IndexOfAny(replace, i);
				if (j == -1)
					break;
				sb.Append(nameBase, i, j - i);
			}
			// Appends the tail after the last match, or the whole name when nothing matched.
			sb.Append(nameBase, i, nameBase.Length - i);
			helpNameBase = sb.ToString();
			Logger.DebugFormat("Constructed help name base: {0}", helpNameBase);
		}

		public string GetHelpFilePath(string helpFolder, CultureInfo ci, string extension)
		{
			if (String.IsNullOrEmpty(helpFolder))
			{
				return null;
			}

			string suffix = "";
			// Without a culture no suffix is added, so the culture-neutral file is looked for.
			if (ci != null)
				suffix = "_" + ci.Name;
			try {
				// E.g. folder "Help", base "MyAppHelp", culture de-DE and ".chm" give
				// "MyAppHelp_de-DE.chm" inside Help.
				string fullPath = Path.Combine(helpFolder, helpNameBase + suffix + extension);
				Logger.DebugFormat("Constructed language-specific filename `{0}'", fullPath);
				if (CheckHelpPath(fullPath))
				{
					return fullPath;
				}
			}
			catch (ArgumentException ex)
			{
				Logger.Error("Invalid characters in path", ex);
			}

			// Reached when the file is missing or the path was rejected.
			return null;
		}

		private bool CheckHelpPath(string path)
		{
			bool exists = File.Exists(path);
			if(exists)
				Logger.Debug("Checked OK");
			else
				Logger.Debug("Check failed");
			return exists;
		}
    }
}
