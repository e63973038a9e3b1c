/*
 * Dumps an IDumpableAsText to a new string, a caller's StringBuilder or a TextWriter. The
 * StringBuilder and writer forms end in the TextWriter overload below, which handles null before
 * calling the object's own dump.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;
using JaltaRix.Helpers.Reflection.Attributes;
using static JaltaRix.Helpers.Assertions.AssertionHelper;

namespace JaltaRix.Helpers.Traits.Dumpable
{
	public static class IDumpableAsTextTrait
	{
		public static String DumpAsText<T>([AllowNull] this T dumpable) where T : IDumpableAsText
		{
			var sb = new StringBuilder();
			dumpable.DumpAsText(sb);
			return sb.ToString();
		}

		public static StringBuilder DumpAsText<T>([AllowNull] this T dumpable, StringBuilder buffer) where T : IDumpableAsText
		{
			return buffer.DumpAsText(dumpable);
		}

		public static StringBuilder DumpAsText<T>([AllowNull] this StringBuilder buffer, [AllowNull] T dumpable) where T : IDumpableAsText
		{
			// The StringWriter writes into the caller's builder, so the dumped text lands in
			// buffer itself.
			DumpAsText(dumpable, new StringWriter(buffer));
			return buffer;
		}

		public static TextWriter DumpAsText<T>([AllowNull] this T dumpable, TextWriter buffer)
			where T : IDumpableAsText
		{
			return buffer.DumpAsText(dumpable);
		}

		public static TextWriter DumpAsText<T>([AllowNull] this TextWriter writer, [AllowNull] T dumpable) where T : IDumpableAsText
		{
			if (dumpable == null)
			{
				// A null value has no runtime type to ask, so the format comes from
				// DumpFormatAttribute on the static type T. A null NullObjectFormat makes Write
				// print nothing.
				var attrib = typeof(T).Attr<DumpFormatAttribute>(true);
				writer.Write(attrib.NullObjectFormat);
			}
			else
			{
				dumpable.DumpAsText(writer);
			}
			return writer;
		}

	}
}
