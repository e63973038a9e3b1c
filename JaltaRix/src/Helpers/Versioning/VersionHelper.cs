/*
 * Reads the four-part file version from a file's version resource. A missing file fails first with
 * FileNotFoundException, which carries the full path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using static JaltaRix.Helpers.Assertions.AssertionHelper;

namespace JaltaRix.Helpers.Versioning
{
	public static class VersionHelper
	{
		public static Version Version(this FileInfo fi)
		{
			AssertNotNull(fi);
			if (!fi.Exists) throw new FileNotFoundException(null, fi.FullName);
			var info = FileVersionInfo.GetVersionInfo(fi.FullName);
			// A file without a version resource reports zero parts, so the result is 0.0.0.0.
			return new(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
		}
	}
}
