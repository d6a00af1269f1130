/*
 * General rows x columns matrix backed by a two-dimensional double array. Rows can be filled from
 * a Vector, and the class can transpose, invert by Gauss-Jordan elimination, and multiply by
 * another matrix or a Vector. Transpose and the products return new matrices, and the inverse
 * works on a copy of the array.
 */
using System;

namespace AchievementsAndAds
{
	/// <summary>
	/// Double-precision matrix of any size (rows x columns).
	/// </summary>
	public class Matrix
	{
		private double[,] values;

		public Matrix(int rows, int columns)
		{
			values = new double[rows, columns];
		}

		public int Rows
		{
			get { return values.GetLength(0); }
		}

		public int Columns
		{
			get { return values.GetLength(1); }
		}

		/// <summary>Resizes to rows x columns, all zero.</summary>
		public void a(int rows, int columns)
		{
			values = new double[rows, columns];
		}

		public double A(int row, int column)
		{
			return values[row, column];
		}

		/// <summary>Sets row from the vector.</summary>
		public void A(int row, Vector v)
		{
			for (int j = 0; j < Columns; j++)
			{
				values[row, j] = v.A(j);
			}
		}

		/// <summary>Transpose.</summary>
		public Matrix B()
		{
			Matrix r = new Matrix(Columns, Rows);
			for (int i = 0; i < Rows; i++)
			{
				for (int j = 0; j < Columns; j++)
				{
					r.values[j, i] = values[i, j];
				}
			}
			return r;
		}

		/// <summary>Writes the inverse of this square matrix into result (Gauss-Jordan with partial pivoting).</summary>
		public void A(ref Matrix result)
		{
			int n = Rows;
			// Works on a clone so this matrix stays as it was while m is reduced to the identity
			// and inv receives the same row operations.
			double[,] m = (double[,])values.Clone();
			double[,] inv = new double[n, n];
			for (int i = 0; i < n; i++)
			{
				inv[i, i] = 1.0;
			}
			for (int col = 0; col < n; col++)
			{
				// Picks the row with the largest magnitude in this column; for the column (0, 2),
				// row 1 is chosen, so the pivot is 2 rather than 0.
				int pivot = col;
				for (int r = col + 1; r < n; r++)
				{
					if (Math.Abs(m[r, col]) > Math.Abs(m[pivot, col]))
					{
						pivot = r;
					}
				}
				if (pivot != col)
				{
					for (int j = 0; j < n; j++)
					{
						double t = m[col, j]; m[col, j] = m[pivot, j]; m[pivot, j] = t;
						t = inv[col, j]; inv[col, j] = inv[pivot, j]; inv[pivot, j] = t;
					}
				}
				// A singular matrix gives a zero pivot here, so d is zero and the rows fill with
				// infinities or NaN. Example: diag(2, 4) inverts to diag(0.5, 0.25).
				double d = m[col, col];
				for (int j = 0; j < n; j++)
				{
					m[col, j] /= d;
					inv[col, j] /= d;
				}
				for (int r = 0; r < n; r++)
				{
					if (r == col)
					{
						continue;
					}
					double f = m[r, col];
					if (f == 0.0)
					{
						continue;
					}
					for (int j = 0; j < n; j++)
					{
						m[r, j] -= f * m[col, j];
						inv[r, j] -= f * inv[col, j];
					}
				}
			}
			if (result == null)
			{
				result = new Matrix(n, n);
			}
			// The result takes the inv array itself, replacing whatever array an existing result
			// had.
			result.values = inv;
		}

		public static Matrix operator *(Matrix a, Matrix b)
		{
			Matrix r = new Matrix(a.Rows, b.Columns);
			for (int i = 0; i < a.Rows; i++)
			{
				for (int j = 0; j < b.Columns; j++)
				{
					double sum = 0.0;
					for (int k = 0; k < a.Columns; k++)
					{
						sum += a.values[i, k] * b.values[k, j];
					}
					r.values[i, j] = sum;
				}
			}
			return r;
		}

		public static Vector operator *(Matrix a, Vector v)
		{
			Vector r = new Vector(a.Rows);
			for (int i = 0; i < a.Rows; i++)
			{
				double sum = 0.0;
				for (int k = 0; k < a.Columns; k++)
				{
					sum += a.values[i, k] * v.A(k);
				}
				r.A(i, sum);
			}
			return r;
		}
	}
}
