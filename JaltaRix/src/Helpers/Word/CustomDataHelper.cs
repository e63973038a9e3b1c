/*
 * Stores typed key/value settings in a Word document as a single custom XML part in a fixed
 * namespace. Each key is a child element of the root, named by that namespace plus the key, and
 * its value is kept as an invariant string. Every read parses the part afresh. Every write
 * rebuilds the XML, deletes all parts in the namespace and adds the new one. The GetOrDefault and
 * GetOrCreate overloads all end in their key-taking factory form.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

using JaltaRix.Helpers.Assertions;
using JaltaRix.Helpers.Functional;
using JaltaRix.Helpers.Strings;

using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;

#nullable enable

namespace JaltaRix.Helpers.Word
{
	public static class CustomDataHelper
	{
		private static readonly XNamespace xmlns = "http://schemas.telbera.com/customdata/v1";

		private static XDocument? ReadCustomXml(this Document doc)
		{
			var custom =
				(from CustomXMLPart part in doc.CustomXMLParts.SelectByNamespace(xmlns.NamespaceName)
				 select part)
				.SingleOrDefault2();

			if (custom is not null)
			{
				// An empty XML string is treated like a missing part, so a writer starts a fresh
				// root.
				return !custom.XML.IsNullOrEmpty() ? XDocument.Parse(custom.XML) : null;
			}

			return null;
		}

		private static void WriteCustomXml(this Document doc, XDocument xml)
		{
			(from CustomXMLPart part in doc.CustomXMLParts.SelectByNamespace(xmlns.NamespaceName)
			 select part).ForEach(m_part => m_part.Delete());

			// Old parts in the namespace are deleted first, so ReadCustomXml later finds just this
			// one.
			doc.CustomXMLParts.Add(xml.ToString());
		}

		private static XElement? ReadCustomProperty(this Document doc, String key)
		{
			var xml = doc.ReadCustomXml();
			var xroot = xml == null ? null : xml.Root;

			if (xroot != null)
			{
				// SingleOrDefault throws if the key element appears more than once.
				return xroot.Elements().SingleOrDefault(xel => xel.Name == xmlns + key);
			}

			return null;
		}

		private static void WriteCustomProperty(this Document doc, XElement prop)
		{
			var xml = doc.ReadCustomXml();

			if (xml == null)
			{
				// The default xmlns puts the root in the helper's namespace, which is also the
				// namespace of each property element.
				xml = XDocument.Parse($@"<custom-data xmlns=""{xmlns}"" />");
			}

			var xroot = xml == null ? null : xml.Root;
			var xcurr = xroot == null ? null : xroot.Elements().SingleOrDefault(xel => xel.Name == prop.Name);

			if (xcurr != null)
			{
				// The element is replaced rather than updated, which keeps one element per key.
				xcurr.Remove();
			}

			AssertionHelper.AssertNotNull(xroot).Add(prop);
			doc.WriteCustomXml(xml);
		}

		public static Boolean CustomContains(this Document doc, String key)
		{
			return doc.ReadCustomProperty(key) != null;
		}

		public static T? CustomGet<T>(this Document doc, String key)
		{
			// A missing key fails this assertion. The GetOrDefault and GetOrCreate forms check
			// CustomContains first.
			var raw = AssertionHelper.AssertNotNull(doc.ReadCustomProperty(key)).Value;
			var item = raw.FromInvariantString<T>();

			return item;
		}

		public static void CustomSet<T>(this Document doc, String key, T value)
		{
			// An existing element is reused only for its name. WriteCustomProperty parses the part
			// again and swaps the stored element for this one.
			var prop = doc.ReadCustomProperty(key) ?? new XElement(xmlns + key);
			var raw = value.ToInvariantString();
			prop.Value = raw;

			doc.WriteCustomProperty(prop);
		}

		public static void CustomRemove(this Document doc, String key)
		{
			var prop = doc.ReadCustomProperty(key);

			if (prop != null)
			{
				// prop belongs to a freshly parsed document, so removing it and writing that
				// document back drops the key.
				var xml = prop.Document;
				prop.Remove();
				doc.WriteCustomXml(xml);
			}
		}

		public static V? CustomGetOrDefault<V>(this Document doc, String key)
			=> doc.CustomGetOrDefault(key, default(V)!);

		public static V CustomGetOrDefault<V>(this Document doc, String key, V value)
			=> doc.CustomGetOrDefault(key, () => value);

		public static V CustomGetOrDefault<V>(this Document doc, String key, Func<V> factory)
			=> doc.CustomGetOrDefault(key, _ => factory());

		/// <summary>
		/// The factory runs only for a missing key, and its value is not stored. For example,
		/// CustomGetOrDefault(key, 5) on a missing key returns 5 and leaves the document unchanged.
		/// </summary>
		public static V CustomGetOrDefault<V>(this Document doc, String key, Func<String, V> factory)
			=> !doc.CustomContains(key) ? factory(key) : doc.CustomGet<V>(key);

		public static V CustomGetOrCreate<V>(this Document doc, String key)
			=> doc.CustomGetOrCreate(key, default(V)!);

		public static V CustomGetOrCreate<V>(this Document doc, String key, V value)
			=> doc.CustomGetOrCreate(key, () => value);

		public static V CustomGetOrCreate<V>(this Document doc, String key, Func<V> factory)
			=> doc.CustomGetOrCreate(key, _ => factory());

		/// <summary>
		/// A hit parses the part twice: once to check the key and once to fetch it. A miss saves
		/// the factory's value with CustomSet and returns it.
		/// </summary>
		public static V CustomGetOrCreate<V>(this Document doc, String key, Func<String, V> factory)
		{
			if (doc.CustomContains(key))
			{
				return doc.CustomGet<V>(key);
			}

			var entity = factory(key);
			doc.CustomSet(key, entity);
			return entity;
		}

	}
}
