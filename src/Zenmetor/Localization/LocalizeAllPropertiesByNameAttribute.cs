/*
 * A marker attribute with no members, allowed only on classes.
 */
using System;

namespace Zenmetor.Localization
{
	[AttributeUsage(AttributeTargets.Class)]
	public class LocalizeAllPropertiesByNameAttribute : Attribute
	{
	}
}
