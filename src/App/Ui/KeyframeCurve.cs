/*
 * Stores a time-ordered list of three-component keys and lets callers build, query, thin out and
 * serialize it. Keys come in through AddKey, which keeps timestamp order, or through ReadKeys,
 * which rebuilds timestamps from byte deltas. FindKeyIndex and Evaluate depend on that order.
 * Simplify only flags keys with mSkip and never removes them, and WriteDeltas and WriteKeys emit
 * the two streams that ReadKeys reads back.
 */
using System.Collections.Generic;
using AchievementsAndAds;

namespace App.Ui {
	public class KeyframeCurve : CurveBase {
		#region Public interface

		public KeyframeCurve()
		{
			ComponentCount = 3;

			Keys2 = new List<CurveKey>();
		}

		/// <summary>
		/// Takes list indices, not timestamps. The reference point lies on the line from key k to
		/// key l by index position, so k=0, l=4, m=1 uses a factor of 0.25.
		/// </summary>
		public override float GetDeviation(int k, int l, int m)
		{

			DoubleVector3 o = ((Keyframe)Keys2[k]).Value + (((Keyframe)Keys2[l]).Value - ((Keyframe)Keys2[k]).Value) * (
				         (float)(m - k) / (float)(l - k)
			         );
			float n = ((float)(((Keyframe)Keys2[m]).Value - o).C());
			
			return n;
		}

		/// <summary>
		/// Here k and l are timestamps, and both must match a key exactly, or m and n stay -1.
		/// Since n starts at 0, m stays -1 when no key between them gives a positive ratio, as with
		/// adjacent keys.
		/// </summary>
		public override void FindMaxDeviation(int k, int l, out int m, out float n)
		{
			int indexa = FindKeyIndex(k);
			int indexb = FindKeyIndex(l);
			m = -1;
			n = -1;
			if (indexa < 0 || indexb < 0) {
				return;
			}
			n = 0;
			for (int q = indexa + 1; q < indexb; q++) {
				float p = GetProjectionRatio(((Keyframe)Keys2[indexa]).Value, ((Keyframe)Keys2[indexb]).Value, ((Keyframe)Keys2[q]).Value);

				if (p > n) {
					n = p;
					m = Keys2[q].mTimestamp;
				}
			}
		}

		public override void ReadKeys(byte[] data, int b, int c, int d, CurveBase.StreamType streamType)
		{
			int typeLen = CurveBase.mDataTypeLen[(int)streamType];
			int time = 0;
			DoubleVector3 temp = DoubleVector3.aOu;

			// The running sum turns the byte deltas at b back into timestamps, and the first byte
			// is the first timestamp itself. Each key's three components sit back to back from c
			// onward.
			for (int i = 0; i < d; i++) {
				time += data[b + i];
				switch (streamType) {
				case StreamType.ST_HALF:
					temp.aOo = A(data, c + i * typeLen * 3);
					temp.aOP = A(data, c + i * typeLen * 3 + 2);
					temp.aOp = A(data, c + i * typeLen * 3 + 4);
					break;
				case StreamType.ST_FLOAT:
					temp.aOo = System.BitConverter.ToSingle(data, c + i * typeLen * 3);
					temp.aOP = System.BitConverter.ToSingle(data, c + i * typeLen * 3 + 4);
					temp.aOp = System.BitConverter.ToSingle(data, c + i * typeLen * 3 + 8);
					break;
				}
				Keyframe point = new Keyframe(time, temp);
				Keys2.Add(point);
			}
		}

		/// <summary>
		/// Needs at least two keys. Each next key is predicted by adding a fixed per-index step cut
		/// to anchor a, which assumes keys are evenly spaced by index rather than by time.
		/// </summary>
		public override void Simplify(float tolerance)
		{

			DoubleVector3 cut;
			int a = 0;
			int b = 1;
			DoubleVector3 next;
			float sqrTolerance = tolerance * tolerance;
			int iter = 0;
			int max = 0;
			cut = (((Keyframe)Keys2[b]).Value - ((Keyframe)Keys2[a]).Value) * (1.0f / (b - a));
			while (b < Keys2.Count) {
				b++;
				next = ((Keyframe)Keys2[a]).Value + cut * (b - a);
				// The run grows while each key stays close to its prediction, compared against the
				// square of tolerance.
				while (b < Keys2.Count && (((Keyframe)Keys2[b]).Value - next).b() < sqrTolerance) {
					b++;
					next += cut;
				}
				if (b >= Keys2.Count) {
					break;
				}
				// Check if the cut between the next point and the last opoint OK for all points prior
				DoubleVector3 curCut = (((Keyframe)Keys2[b]).Value - ((Keyframe)Keys2[a]).Value) * (1.0f / (b - a));
				bool ok = true;
				iter++;
				// The steeper or flatter slope from a to b is kept only if every key strictly
				// between them is still close to that line.
				for (int c = a + 1; c < b; c++) {
					max++;
					DoubleVector3 nextPt = ((Keyframe)Keys2[a]).Value + curCut * (c - a);
					if ((((Keyframe)Keys2[c]).Value - nextPt).b() >= sqrTolerance) {
						ok = false;
					}
				}
				
				if (ok) {
					cut = curCut;
				} else {
					// The run a..b cannot be one line: it ends at b-1, so the keys between a and b-1
					// are marked skipped and b-1 becomes the new anchor.
					for (int c = a + 1; c < b - 1; c++) {
						Keys2[c].mSkip = true;
					}
					a = b - 1;
					cut = (((Keyframe)Keys2[b]).Value - ((Keyframe)Keys2[a]).Value) * (1.0f / (b - a));
				}
			}
			// Neither loop that flags keys can reach index 0 or the last index, so the curve's end
			// keys are never flagged.
			for (int i = a + 1; i < Keys2.Count - 1; i++) {
				Keys2[i].mSkip = true;
			}
		}
		
		public override string ToString()
		{
			string res = string.Empty;
			for (int i = 0; i < Keys2.Count; i++) {
				res += FormatKey(i) + "\n";
			}
			return res;
		}

		/// <summary>
		/// The caller sizes data beforehand. Keys are written from off with stride len*3, in x, y,
		/// z order, and off then moves past them.
		/// </summary>
		public override void WriteKeys(ref byte[] data, ref int off, CurveBase.StreamType streamType)
		{
			int len = CurveBase.mDataTypeLen[(int)streamType];
			byte[] x = new byte[len];
			byte[] y = new byte[len];
			byte[] z = new byte[len];
			for (int i = 0; i < Keys2.Count; i++) {
				Keyframe point = (Keyframe)Keys2[i];
				switch (streamType) {
				case StreamType.ST_HALF:
					x = base.a((float)point.Value.aOo);
					y = base.a((float)point.Value.aOP);
					z = base.a((float)point.Value.aOp);
					break;
				case StreamType.ST_FLOAT:
					x = System.BitConverter.GetBytes((float)point.Value.aOo);
					y = System.BitConverter.GetBytes((float)point.Value.aOP);
					z = System.BitConverter.GetBytes((float)point.Value.aOp);
					break;
				}
				for (int j = 0; j < len; j++) {
					data[off + i * len * 3 + j + len * 0] = x[j];
					data[off + i * len * 3 + j + len * 1] = y[j];
					data[off + i * len * 3 + j + len * 2] = z[j];
				}
			}
			off += Keys2.Count * len * 3;
		}

		/// <summary>
		/// Writes one byte per key at off: first the first timestamp, then each key's gap to the
		/// previous one, which ReadKeys adds back up.
		/// </summary>
		public override void WriteDeltas(ref byte[] data, ref int off)
		{
			
			data[off] = (byte)(Keys2[0].mTimestamp);
			for (int i = 1; i < Keys2.Count; i++) {
				int delta = Keys2[i].mTimestamp - Keys2[i - 1].mTimestamp;
				if (delta > 255) {
					global::Client.Logger.Error("delta > 255 : " + delta, null);
				}
				data[off + i] = (byte)delta;
			}
			off += Keys2.Count;
		}

		/// <summary>
		/// Inserts before the first later key, so a duplicate timestamp goes after the existing
		/// one; adding 10 to keys 0, 10, 20 puts it at index 2.
		/// </summary>
		public void AddKey(int time, DoubleVector3 pos)
		{
			Keyframe point = new Keyframe(time, pos);
			if (Keys2.Count > 0 && Keys2[Keys2.Count - 1].mTimestamp < time || Keys2.Count == 0) {
				Keys2.Add(point);
			} else {
				int ind = 0;
				for(; ind < Keys2.Count; ind++) {
					if (Keys2[ind].mTimestamp > time) {
						break;
					}
				}
				Keys2.Insert(ind, point);
			}
		}
		#endregion
		#region Protected logic
		protected float GetProjectionRatio(DoubleVector3 p0, DoubleVector3 p1, DoubleVector3 pn)
		{
			DoubleVector3 nominator = p1 - p0;

			float a = (float)DoubleVector3.A(pn - p0, nominator).C();
			float denominator = (float)nominator.C();
			
			return a /  denominator;
		}

		public DoubleVector3 GetValue(int n)
		{
			return ((Keyframe)Keys2[n]).Value;
		}

		/// <summary>
		/// A time before the first key leaves lower and higher both at 0, and a time after the last
		/// leaves both at the last index, so end values are held. Keys at 10 and 20 with time 15
		/// give a factor of 0.5.
		/// </summary>
		public DoubleVector3 Evaluate(int time)
		{
			// Find the smallest timestamps that are lower and higher that the one given
			int lower = 0;
			int higher = Keys2.Count - 1;
			int exact = -1;
			for (int i = 0; i < Keys2.Count; i++) { 
				if (Keys2[i].mTimestamp == time) {
					exact = i;
					break;
				} else if (Keys2[i].mTimestamp < time) {
					lower = i;
				} else {
					higher = i;
					break;
				}
			}
			if (exact > -1) {
				return ((Keyframe)Keys2[exact]).Value;
			}

			if (lower == higher) {
				return ((Keyframe)Keys2[lower]).Value;
			}

			// Interpolate
			DoubleVector3 interpole =  ((Keyframe)Keys2[lower]).Value + (((Keyframe)Keys2[higher]).Value - ((Keyframe)Keys2[lower]).Value) *
				(
					// Ratio between the interpolated time and the two nearest truth
					(float)(time - Keys2[lower].mTimestamp) / (Keys2[higher].mTimestamp - Keys2[lower].mTimestamp)
				);

			return interpole;
		}

		/// <summary>
		/// Binary search for the first timestamp at least n; returns it only on an exact match, so
		/// the first of any duplicates wins.
		/// </summary>
		public int FindKeyIndex(int n)
		{
			int minToCheck = 0;
			int maxToCheck = Keys2.Count;

			while (minToCheck < maxToCheck) {
				int pivot = (minToCheck + maxToCheck) / 2;

				// time comparisons
				if (Keys2[pivot].mTimestamp >= n) {
					maxToCheck = pivot;
				} else {
					minToCheck = (pivot + 1);
				}
			}
			if (minToCheck < Keys2.Count && Keys2[minToCheck].mTimestamp == n) {
				return minToCheck;
			}
			return -1;
		}

		/// <summary>
		/// Produces output like "12 1,00000 2,50000 0,00000", with a comma in place of every dot.
		/// </summary>
		public string FormatKey(int n)
		{
			Keyframe p = (Keyframe)Keys2[n];
			string res = Keys2[n].mTimestamp + " " +
				p.Value.aOo.ToString("F5") + " " + p.Value.aOP.ToString("F5") + " " + p.Value.aOp.ToString("F5");
			res = res.Replace('.', ',');
			return res;
		}

		protected class Keyframe : CurveBase.CurveKey {
			public DoubleVector3 Value;

			public Keyframe(int time,  DoubleVector3 pos)
				: base(time)
			{
				Value = pos;
			}
		}
		#endregion
	}
}
