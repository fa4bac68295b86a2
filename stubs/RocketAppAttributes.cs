// Stand-in for the application framework's attribute that marks a class to be registered as a
// singleton.
using System;

namespace RocketApp.Attributes
{
	[AttributeUsage (AttributeTargets.Class, Inherited = false)]
	public sealed class SingletonAttribute : Attribute
	{
	}
}
