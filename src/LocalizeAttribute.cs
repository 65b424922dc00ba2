/*
 * A marker attribute with no members, allowed only on fields such as Task.text.
 */
using System;

[AttributeUsage(AttributeTargets.Field)]
public class LocalizeAttribute : Attribute { }
