/*
 * Buckets a byte count into a SizeGroups member and returns that member's Description attribute
 * text, falling back to its name.
 */
using System;
using System.ComponentModel;

namespace MainApp.Library
{
	public static class SizeHelper
	{
		public static SizeGroups GetSizeGroup(long size)
		{
			// Boundaries are binary multiples: 107374182400 is 100 × 1024³; a 200 GiB size,
			// 214748364800, lands in Size100GBto250GB, and zero or negative sizes land in the
			// first group.
			if (size < 107374182400)
				return SizeGroups.SizeLessThan100GB;
			else if ((size >= 107374182400) && (size < 268435456000))
				return SizeGroups.Size100GBto250GB;
			else if ((size >= 268435456000) && (size < 536870912000))
				return SizeGroups.Size250GBto500GB;
			else if ((size >= 536870912000) && (size < 1099511627776))
				return SizeGroups.Size500GBto1TB;
			else if ((size >= 1099511627776) && (size < 2199023255552))
				return SizeGroups.Size1TBto2TB;
			else if ((size >= 2199023255552) && (size < 3298534883328))
				return SizeGroups.Size2TBto3TB;
			else if ((size >= 3298534883328) && (size < 4398046511104))
				return SizeGroups.Size3TBto4TB;
			else if ((size >= 4398046511104))
				return SizeGroups.SizeGreaterThan4TB;
			else
				return SizeGroups.SizeUnknown;
		}

		public static string GetSizeGroupDescription(long size)
		{
			return GetSizeGroupDescription(GetSizeGroup(size));
		}

		public static string GetSizeGroupDescription(SizeGroups group)
		{
			return GetEnumDescription(group);
		}

		private static string GetEnumDescription(Enum value)
		{
			// Reflection reads the DescriptionAttribute on the enum field named by the value;
			// without one the member name is returned.
			var attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
			if ((attributes != null) && (attributes.Length > 0))
			{
				return attributes[0].Description;
			}

			return value.ToString();
		}
	}
}
