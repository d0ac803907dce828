using System;
using System.Collections.Generic;
using System.Linq;

namespace MyComparer
{
	/// <summary>
	/// Two 16-byte MD5 digests with the same bytes are the same key.
	/// </summary>
	public class Comparer16Bytes : IEqualityComparer<byte[]>
	{
		public bool Equals(byte[] x, byte[] y) { return x.SequenceEqual(y); }

		public int GetHashCode(byte[] digest) { return BitConverter.ToInt32(digest, 0); }
	}
}
