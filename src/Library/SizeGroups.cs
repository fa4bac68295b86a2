/*
 * Buckets of disk size for display, each with its text in a Description attribute; SizeUnknown
 * comes first, so it is the enum's default value, 0.
 */
using System.ComponentModel;

namespace MainApp.Library
{
	public enum SizeGroups
	{
		[Description ("Unknown size")]
		SizeUnknown,
		[Description ("less than 100 GB")]
		SizeLessThan100GB,
		[Description ("100 GB to 250 GB")]
		Size100GBto250GB,
		[Description ("250 GB to 500 GB")]
		Size250GBto500GB,
		[Description ("500 GB to 1 TB")]
		Size500GBto1TB,
		[Description ("1 TB to 2 TB")]
		Size1TBto2TB,
		[Description ("2 TB to 3 TB")]
		Size2TBto3TB,
		[Description ("3 TB to 4 TB")]
		Size3TBto4TB,
		[Description ("more than 4 TB")]
		SizeGreaterThan4TB
	}
}
