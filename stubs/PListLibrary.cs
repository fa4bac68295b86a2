// Stand-in for the property-list library that the program reads its plists with; the parsing is
// handed on to plist-cil.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Claunia.PropertyList;
using PListLibrary.Documents;

namespace PListLibrary
{
	public static class PList
	{
		public static PListDocument Parse (string content)
		{
			return new PListDocument (new PListEntry (PropertyListParser.Parse (Encoding.UTF8.GetBytes (content))));
		}
	}
}

namespace PListLibrary.Documents
{
	public class PListDocument
	{
		public PListDocument (PListEntry root)
		{
			Root = root;
		}

		public PListEntry Root { get; }
	}

	public class PListEntry
	{
		private readonly NSObject _value;

		public PListEntry (NSObject value)
		{
			_value = value;
		}

		// Null for a missing key or for an entry that is no dictionary.
		public PListEntry this [string key] {
			get {
				return _value is NSDictionary dictionary && dictionary.TryGetValue (key, out var child) ? new PListEntry (child) : null;
			}
		}

		public PListEntry this [int index] {
			get { return new PListEntry (((NSArray)_value) [index]); }
		}

		public IEnumerable<PListEntry> Children {
			get {
				if (_value is NSArray array)
					return array.Select (x => new PListEntry (x));
				if (_value is NSDictionary dictionary)
					return dictionary.Values.Select (x => new PListEntry (x));
				return Enumerable.Empty<PListEntry> ();
			}
		}

		public static explicit operator string (PListEntry entry)
		{
			return entry == null ? null : (entry._value as NSString)?.Content ?? entry._value?.ToString ();
		}

		public static explicit operator bool (PListEntry entry)
		{
			return entry != null && ((NSNumber)entry._value).ToBool ();
		}
	}
}
