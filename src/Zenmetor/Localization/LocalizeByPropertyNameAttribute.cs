/*
 * A marker attribute with no members, allowed on properties and fields.
 */
using System;

namespace Zenmetor.Localization
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class LocalizeByPropertyNameAttribute : Attribute
	{
	}
}
