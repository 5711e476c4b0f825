/*
 * Yields each index where byte sequence y starts within x, narrowing candidate positions once per
 * byte of y.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrileDor.Inspector.Network
{
	static class ArrayExtensions
	{
		public static IEnumerable<int> StartingIndex(this Byte[] x, Byte[] y)
		{
			var a = Enumerable.Range(0, Math.Max(0, x.Length - y.Length + 1));
			for (int i = 0; i < y.Length; i++)
				a = a.Where(n => x[n + i] == y[i]).ToArray();
			return a;
		}
	}
}
