/*
 * Compares integers by plain value equality and hashes each one with its own GetHashCode, through
 * explicit interface members.
 */
using System.Collections;
using System.Collections.Generic;

public class IntergerComparer : IEqualityComparer<int>
{
	bool IEqualityComparer<int>.Equals (int x, int y)
	{
		return x == y;
	}

	int IEqualityComparer<int>.GetHashCode (int obj)
	{
		return obj.GetHashCode ();
	}
}
