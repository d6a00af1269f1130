/*
 * Micro-benchmarks, run as a MonoBehaviour, that compare Unity's float Vector3 and Matrix4x4 with
 * DoubleVector3, DoubleMatrix3 and Matrix3 on construction, addition, multiplication and
 * conversion. Each Update runs every test in a fixed order. Each test resets and restarts the
 * shared Stopwatch s, so the time read right after it covers that test alone. Most tests fill
 * arrays of k random elements before starting the clock and time only the operation loop. The
 * construction tests time the array allocation together with the loop. Every call allocates
 * several arrays of a million elements, so one frame does a large amount of allocation.
 */
using System.Diagnostics;
using Caching;
using AchievementsAndAds;
using System;
using Controls;
using CustomAvatar;
using UnityEngine;

[ObfuscatorSkipMonoBehaviour]
public class SpeedTest : MonoBehaviour {
	/// <summary>
	/// Element count of every array and iteration count of every timed loop.
	/// </summary>
	private const int k = 1000000;
	/// <summary>
	/// Shared by all tests. Each test leaves it stopped and holding only its own time, which Update
	/// reads before the next test resets it.
	/// </summary>
	private Stopwatch s = new Stopwatch();

	public SpeedTest () {
	}
	
	public void Start() {
	}

	/// <summary>
	/// Unity calls this every frame while the component is enabled, so the whole suite repeats each
	/// frame.
	/// </summary>
	public void Update ()
	{
		zero ();
		// Each line passes a label and s.ElapsedMilliseconds to Client.Logger.G, so the figure
		// belongs to the test called just before it.
		Client.Logger.G ("Vector3 (new):\t" + s.ElapsedMilliseconds + " ms");
		zeroQ ();
		Client.Logger.G ("Vector3 (zero):\t" + s.ElapsedMilliseconds + " ms");

		zeroD ();
		Client.Logger.G ("DVector3 (new):\t" + s.ElapsedMilliseconds + " ms");
		zeroDQ ();
		Client.Logger.G ("DVector3 (zero):\t" + s.ElapsedMilliseconds + " ms");

		// This mtrxI_newD time is discarded, because mtrxI_new2 resets s before the Matrix4x4
		// figure is read. The DoubleMatrix3 construction time comes from the second mtrxI_newD
		// call below.
		mtrxI_newD ();
		mtrxI_new2 ();
		Client.Logger.G ("Matrix4x4 (new):\t" + s.ElapsedMilliseconds + " ms");
		mtrxI_ID ();
		Client.Logger.G ("Matrix4x4 (Identity):\t" + s.ElapsedMilliseconds + " ms");

		mtrxI_newD ();
		Client.Logger.G ("DMatrix3 (new):\t" + s.ElapsedMilliseconds + " ms");
		mtrxI_IDD ();
		Client.Logger.G ("DMatrix3 (Identity):\t" + s.ElapsedMilliseconds + " ms");

		mtrxD_new ();
		Client.Logger.G ("DDMatrix3 (new):\t" + s.ElapsedMilliseconds + " ms");
		mtrxD_ID ();
		Client.Logger.G ("DDMatrix3 (Identity):\t" + s.ElapsedMilliseconds + " ms");

		addm ();
		Client.Logger.G ("Vector3 (add):\t" + s.ElapsedMilliseconds + " ms");

		addD ();
		Client.Logger.G ("DVector3 (add):\t" + s.ElapsedMilliseconds + " ms");
		addD2 ();
		Client.Logger.G ("DVector3 (add2):\t" + s.ElapsedMilliseconds + " ms");

		addmD ();
		Client.Logger.G ("DMatrix3 (add):\t" + s.ElapsedMilliseconds + " ms");
		addmD2 ();
		Client.Logger.G ("DMatrix3 (add2):\t" + s.ElapsedMilliseconds + " ms");

		addDD ();
		Client.Logger.G ("DDMatrix3 (add):\t" + s.ElapsedMilliseconds + " ms");
		addmDD ();
		Client.Logger.G ("DDMatrix3 (add2):\t" + s.ElapsedMilliseconds + " ms");

		// mull and mullV work on default Matrix4x4 values, which are all zero, so they time the
		// operators on zero input.
		mull ();
		Client.Logger.G ("Matrix4x4 (mull):\t" + s.ElapsedMilliseconds + " ms");
		mullV ();
		Client.Logger.G ("Matrix4x4 (mullV):\t" + s.ElapsedMilliseconds + " ms");

		mullD ();
		Client.Logger.G ("DMatrix3 (mull):\t" + s.ElapsedMilliseconds + " ms");
		mullD2 ();
		Client.Logger.G ("DMatrix3 (mull2):\t" + s.ElapsedMilliseconds + " ms");
		mullDV ();
		Client.Logger.G ("DMatrix3 (mullV):\t" + s.ElapsedMilliseconds + " ms");
		mullDV2 ();
		Client.Logger.G ("DMatrix3 (mullV2):\t" + s.ElapsedMilliseconds + " ms");

		mullDDD ();
		Client.Logger.G ("DDMatrix3 (mull):\t" + s.ElapsedMilliseconds + " ms");
		mullDDD2 ();
		Client.Logger.G ("DDMatrix3 (mull2):\t" + s.ElapsedMilliseconds + " ms");
		mullDDDV ();
		Client.Logger.G ("DDMatrix3 (mullV):\t" + s.ElapsedMilliseconds + " ms");
		mullDDDV2 ();
		Client.Logger.G ("DDMatrix3 (mullV2):\t" + s.ElapsedMilliseconds + " ms");

		// The two conversion tests differ only in call shape. One builds a new DoubleVector3 from
		// ref v[i]; the other calls A on the existing array element.
		convert1();
		Client.Logger.G ("Vector3ToDVector3_1:\t" + s.ElapsedMilliseconds + " ms");
		convert2();
		Client.Logger.G ("Vector3ToDVector3_2:\t" + s.ElapsedMilliseconds + " ms");
	}

	/// <summary>
	/// Times the Matrix3 + operator over a million pairs, each element combined with the last one.
	/// The single result r is overwritten on every iteration.
	/// </summary>
	void addDD()
	{
		Matrix3[] v = new Matrix3[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = new Matrix3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
        }
		Matrix3 r = new Matrix3();

		s.Reset ();
		s.Start ();
		for (int i = 0; i < v.Length; i++) {
			r = v[i] + v[v.Length - 1];
        }
		s.Stop ();
		// Written after s.Stop, so this assignment falls outside the timed part.
		r.Px  = 1.0;
	}

	/// <summary>
	/// Counterpart to addDD that calls Matrix3.A with ref operands and a ref result element instead
	/// of the + operator, storing each result in its own r slot.
	/// </summary>
	void addmDD()
	{
		Matrix3[] v = new Matrix3[SpeedTest.k];
		Matrix3[] r = new Matrix3[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = new Matrix3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			r [i] = new Matrix3();
		}

		s.Reset ();
		s.Start ();
		for (int i = 0; i < v.Length; i++) {
			Matrix3.A(ref v[i], ref v[v.Length - 1], ref r[i]);
		}
		s.Stop ();
	}

	/// <summary>
	/// Times the Matrix3 * operator, each element paired with the last one, with results stored per
	/// element.
	/// </summary>
	void mullDDD()
	{
		Matrix3[] v = new Matrix3[SpeedTest.k];
		Matrix3[] r = new Matrix3[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = new Matrix3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			r [i] = new Matrix3();
		}

		s.Reset ();
		s.Start ();
		for (int i = 0; i < v.Length; i++) {
			r [i] = v [i] * v [v.Length - 1];
		}
		s.Stop ();
	}

	/// <summary>
	/// Counterpart to mullDDD that calls Matrix3.a with ref operands and a ref result slot.
	/// </summary>
	void mullDDD2()
	{
		Matrix3[] v = new Matrix3[SpeedTest.k];
		Matrix3[] r = new Matrix3[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = new Matrix3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			r [i] = new Matrix3();
		}

		s.Reset ();
		s.Start ();
		for (int i = 0; i < v.Length; i++) {
			Matrix3.a(ref v [i], ref v [v.Length - 1], ref r [i]);
		}
		s.Stop ();
	}

	/// <summary>
	/// Times the * operator between Matrix3 and DoubleVector3. Each matrix is paired with its own
	/// random vector, not with the last one.
	/// </summary>
	void mullDDDV()
	{
		Matrix3[] v = new Matrix3[SpeedTest.k];
		DoubleVector3[] v1 = new DoubleVector3[SpeedTest.k];
		DoubleVector3[] v2 = new DoubleVector3[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = new Matrix3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			v1 [i] = new DoubleVector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			v2 [i] = new DoubleVector3();
		}

		s.Reset ();
		s.Start ();
		for (int i = 0; i < v.Length; i++) {
			v2 [i] = v [i] * v1 [i];
		}
		s.Stop ();
	}

	/// <summary>
	/// Counterpart to mullDDDV that calls Matrix3.A with an out result slot.
	/// </summary>
	void mullDDDV2()
	{
		Matrix3[] v = new Matrix3[SpeedTest.k];
		DoubleVector3[] v1 = new DoubleVector3[SpeedTest.k];
		DoubleVector3[] v2 = new DoubleVector3[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = new Matrix3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			v1 [i] = new DoubleVector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			v2 [i] = new DoubleVector3();
		}

		s.Reset ();
		s.Start ();
		for (int i = 0; i < v.Length; i++) {
			Matrix3.A(ref v [i], ref v1 [i], out v2 [i]);
		}
		s.Stop ();
	}

	/// <summary>
	/// Times both the array allocation and a default DoubleMatrix3 assigned to each element.
	/// </summary>
	void mtrxI_newD()
	{
		s.Reset ();
		s.Start ();
		DoubleMatrix3[] v = new DoubleMatrix3[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v[i] = new DoubleMatrix3();
		}
		s.Stop ();
	}

	/// <summary>
	/// Same shape as mullDDDV but with DoubleMatrix3 as the matrix type, for a direct comparison.
	/// </summary>
	void mullDV()
	{
		DoubleMatrix3[] v = new DoubleMatrix3[SpeedTest.k];
		DoubleVector3[] v1 = new DoubleVector3[SpeedTest.k];
		DoubleVector3[] v2 = new DoubleVector3[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = new DoubleMatrix3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			v1 [i] = new DoubleVector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			v2 [i] = new DoubleVector3();
		}

		s.Reset ();
		s.Start ();
		for (int i = 0; i < v.Length; i++) {
			v2 [i] = v [i] * v1 [i];
		}
		s.Stop ();
	}

	/// <summary>
	/// Counterpart to mullDV that calls DoubleMatrix3.A with an out result slot.
	/// </summary>
	void mullDV2()
	{
		DoubleMatrix3[] v = new DoubleMatrix3[SpeedTest.k];
		DoubleVector3[] v1 = new DoubleVector3[SpeedTest.k];
		DoubleVector3[] v2 = new DoubleVector3[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = new DoubleMatrix3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			v1 [i] = new DoubleVector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			v2 [i] = new DoubleVector3();
		}

		s.Reset ();
		s.Start ();
		for (int i = 0; i < v.Length; i++) {
			DoubleMatrix3.A(ref v [i], ref v1 [i], out v2 [i]);
		}
		s.Stop ();
	}

	/// <summary>
	/// Times the DoubleMatrix3 * operator, each element multiplied with the last one.
	/// </summary>
	void mullD()
	{
		DoubleMatrix3[] v = new DoubleMatrix3[SpeedTest.k];
		DoubleMatrix3[] r = new DoubleMatrix3[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = new DoubleMatrix3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			r [i] = new DoubleMatrix3();
		}

		s.Reset ();
		s.Start ();
		for (int i = 0; i < v.Length; i++) {
			r [i] = v [i] * v [v.Length - 1];
		}
		s.Stop ();
	}

	/// <summary>
	/// Counterpart to mullD that calls DoubleMatrix3.A with ref operands and an out result slot.
	/// </summary>
	void mullD2()
	{
		DoubleMatrix3[] v = new DoubleMatrix3[SpeedTest.k];
		DoubleMatrix3[] r = new DoubleMatrix3[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = new DoubleMatrix3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			r [i] = new DoubleMatrix3();
		}

		s.Reset ();
		s.Start ();
		for (int i = 0; i < v.Length; i++) {
			DoubleMatrix3.A(ref v [i], ref v [v.Length - 1], out r [i]);
		}
		s.Stop ();
	}

	/// <summary>
	/// Counterpart to addD that passes both operands by ref to DoubleVector3.a and writes into one
	/// local r through out. Unlike addD, the operands come from two separate random arrays.
	/// </summary>
	void addD2()
	{
		DoubleVector3[] v = new DoubleVector3[SpeedTest.k];
		DoubleVector3[] v2 = new DoubleVector3[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = new DoubleVector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			v2 [i] = new DoubleVector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
		}

		s.Reset ();
		s.Start ();
		// Constructed after s.Start, so its creation is part of the timed figure.
		DoubleVector3 r = new DoubleVector3();
		for (int i = 0; i < v.Length; i++) {
			DoubleVector3.a(ref v[i], ref v2[i], out r);
		}
		s.Stop ();
		r.aOo = 0;
	}

	/// <summary>
	/// Times the DoubleMatrix3 + operator into a single local result, each element combined with
	/// the last one.
	/// </summary>
	void addmD()
	{
		DoubleMatrix3[] v = new DoubleMatrix3[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = new DoubleMatrix3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
		}
		DoubleMatrix3 r = new DoubleMatrix3();

		s.Reset ();
		s.Start ();
		for (int i = 0; i < v.Length; i++) {
			r = v[i] + v[v.Length - 1];
		}
		s.Stop ();
		r.aOe = 1.0;
	}

	/// <summary>
	/// Counterpart to addmD that calls DoubleMatrix3.a with an out slot per element.
	/// </summary>
	void addmD2()
	{
		DoubleMatrix3[] v = new DoubleMatrix3[SpeedTest.k];
		DoubleMatrix3[] r = new DoubleMatrix3[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = new DoubleMatrix3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			r [i] = new DoubleMatrix3();
		}

		s.Reset ();
		s.Start ();
		for (int i = 0; i < v.Length; i++) {
			DoubleMatrix3.a(ref v[i], ref v[v.Length - 1], out r[i]);
		}
		s.Stop ();
	}

	/// <summary>
	/// v holds default, all-zero matrices, while v2 holds random vectors.
	/// </summary>
	void mullV()
	{
		Matrix4x4[] v = new Matrix4x4[SpeedTest.k];
		Vector3[] v2 = new Vector3[SpeedTest.k];
		Vector3[] v3 = new Vector3[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = new Matrix4x4 ();
			v2[i] = new Vector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			v3[i] = new Vector3();
		}

		s.Reset ();
		s.Start ();
		for (int i = 0; i < v.Length; i++) {
			v3 [i] = v [i] * v2[i];
		}
		s.Stop ();
	}

	void mull()
	{
		Matrix4x4[] v = new Matrix4x4[SpeedTest.k];
		Matrix4x4[] r = new Matrix4x4[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = new Matrix4x4 ();
			r [i] = new Matrix4x4 ();
		}

		s.Reset ();
		s.Start ();
		for (int i = 0; i < v.Length; i++) {
			r [i] = v [i] * v [v.Length - 1];
		}
		s.Stop ();
	}

	/// <summary>
	/// Times the array allocation plus a default Matrix4x4 in every element. Its figure is the one
	/// logged as Matrix4x4 (new).
	/// </summary>
	void mtrxI_new2()
	{
		s.Reset ();
		s.Start ();
		Matrix4x4[] v = new Matrix4x4[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = new Matrix4x4 ();
		}
		s.Stop ();
	}

	/// <summary>
	/// Matrix4x4.identity is a static property, so this times reading it a million times, against
	/// the default constructor in mtrxI_new2.
	/// </summary>
	void mtrxI_ID()
	{
		s.Reset ();
		s.Start ();
		Matrix4x4[] v = new Matrix4x4[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = Matrix4x4.identity;
		}
		s.Stop ();
	}

	/// <summary>
	/// Times the Vector3 + operator into a single local result, each element combined with the last
	/// one.
	/// </summary>
	void addm()
	{
		Vector3[] v = new Vector3[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = new Vector3 (UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
		}

		s.Reset ();
		s.Start ();
		Vector3 r = new Vector3();
		for (int i = 0; i < v.Length; i++) {
			r = v[i] + v[v.Length - 1];
		}
		s.Stop ();
		r.x = 0;
	}

	/// <summary>
	/// Times the array allocation plus a default Matrix3 in every element.
	/// </summary>
	void mtrxD_new()
	{
		s.Reset ();
		s.Start ();
		Matrix3[] v = new Matrix3[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = new Matrix3 ();
		}
		s.Stop ();
	}

	/// <summary>
	/// Counterpart to mtrxI_newD that copies DoubleMatrix3.anz into every element.
	/// </summary>
	void mtrxI_IDD()
	{
		s.Reset ();
		s.Start ();
		DoubleMatrix3[] v = new DoubleMatrix3[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = DoubleMatrix3.anz;
		}
		s.Stop ();
	}

	/// <summary>
	/// Counterpart to mtrxD_new that assigns the result of Matrix3.C() to every element.
	/// </summary>
	void mtrxD_ID()
	{
		s.Reset ();
		s.Start ();
		Matrix3[] v = new Matrix3[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = Matrix3.C();
		}
		s.Stop ();
	}

	/// <summary>
	/// DoubleVector3 version of addm: the + operator, each element combined with the last one.
	/// </summary>
	void addD()
	{
		DoubleVector3[] v = new DoubleVector3[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = new DoubleVector3 (UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
		}

		s.Reset ();
		s.Start ();
		DoubleVector3 r = new DoubleVector3();
		for (int i = 0; i < v.Length; i++) {
			r = v[i] + v[v.Length - 1];
		}
		s.Stop ();
		r.aOo = 0;
	}

	/// <summary>
	/// Times allocation plus default construction of Vector3. It pairs with zeroQ, which copies
	/// Vector3.zero instead.
	/// </summary>
	void zero ()
	{
		s.Reset ();
		s.Start ();
		Vector3[] v = new Vector3[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = new Vector3();
		}
		s.Stop ();
	}

	void zeroD ()
	{
		s.Reset ();
		s.Start ();
		DoubleVector3[] v = new DoubleVector3[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = new DoubleVector3();
		}
		s.Stop ();
	}

	/// <summary>
	/// Both conversion tests prefill dv with DoubleVector3.aOu and random v values outside the
	/// timed part, so only the conversion loop is measured.
	/// </summary>
	void convert1()
	{
		Vector3[] v = new Vector3[SpeedTest.k];
		DoubleVector3[] dv = new DoubleVector3[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = new Vector3 (UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			dv [i] = DoubleVector3.aOu;
        }

		s.Reset ();
		s.Start ();
		for (int i = 0; i < v.Length; i++) {
			dv[i] = new DoubleVector3(ref v[i]);
        }
		s.Stop ();
	}

	void convert2()
	{
		Vector3[] v = new Vector3[SpeedTest.k];
		DoubleVector3[] dv = new DoubleVector3[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = new Vector3 (UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			dv [i] = DoubleVector3.aOu;
        }

		s.Reset ();
		s.Start ();
		for (int i = 0; i < v.Length; i++) {
			dv[i].A(ref v[i]);
        }
		s.Stop ();
	}

	/// <summary>
	/// Times copying Vector3.zero into a freshly allocated array, with the allocation inside the
	/// timed part.
	/// </summary>
	void zeroQ ()
	{
		s.Reset ();
		s.Start ();
		Vector3[] v = new Vector3[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = Vector3.zero;
		}
		s.Stop ();
	}

	/// <summary>
	/// Copies DoubleVector3.aOu into each element, the counterpart to the default construction in
	/// zeroD.
	/// </summary>
	void zeroDQ ()
	{
		s.Reset ();
		s.Start ();
		DoubleVector3[] v = new DoubleVector3[SpeedTest.k];
		for (int i = 0; i < v.Length; i++) {
			v [i] = DoubleVector3.aOu;
		}
		s.Stop ();
	}


}
