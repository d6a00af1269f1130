using System;
using System.Collections.Generic;

namespace App
{
	/// <summary>
	/// A curve of timed keys (e.g. a recorded position track) that can be simplified and written
	/// to or read from a byte stream: key times as one-byte deltas, values as halves or floats.
	/// </summary>
	public abstract class CurveBase
	{
		public enum StreamType
		{
			ST_HALF,
			ST_FLOAT
		}

		/// <summary>Bytes per value component for each StreamType.</summary>
		public static readonly int[] mDataTypeLen = new int[] { 2, 4 };

		/// <summary>Value components per key.</summary>
		public int ComponentCount;

		public List<CurveKey> Keys2;

		public abstract float GetDeviation(int k, int l, int m);

		public abstract void FindMaxDeviation(int k, int l, out int m, out float n);

		public abstract void ReadKeys(byte[] data, int timeOffset, int valueOffset, int count, StreamType streamType);

		public abstract void Simplify(float tolerance);

		public abstract void WriteKeys(ref byte[] data, ref int off, StreamType streamType);

		public abstract void WriteDeltas(ref byte[] data, ref int off);

		/// <summary>Reads a half-precision value at the offset.</summary>
		protected double A(byte[] data, int offset)
		{
			return (double)BitConverter.ToHalf(data, offset);
		}

		/// <summary>The half-precision bytes of the value.</summary>
		protected byte[] a(float value)
		{
			return BitConverter.GetBytes((Half)value);
		}

		/// <summary>A key at a time stamp; skipped keys are left out when the curve is written simplified.</summary>
		public class CurveKey
		{
			public int mTimestamp;

			public bool mSkip;

			public CurveKey(int time)
			{
				mTimestamp = time;
			}
		}
	}
}
