using System;
using UnityEngine;

// Marks an inspector field to be shown on one line.
[AttributeUsage(AttributeTargets.Field)]
public class CompactAttribute : PropertyAttribute
{
}
