// Stand-in for ProBuilder's ProBuilder2.Common.pbUtil: the array helper the game calls (Contains).
using System;
using System.Collections.Generic;

namespace ProBuilder2.Common
{
	public static class pbUtil
	{
		public static bool Contains<T>(T[] array, T value)
		{
			return array != null && Array.IndexOf(array, value) >= 0;
		}
	}
}
