using System;

namespace J
{
	/// <summary>
	/// Tyre curve: slip stiffnesses, load-dependent friction and the shape of force over combined slip.
	/// </summary>
	public class Jy
	{
		/// <summary>Lateral slip stiffness (N per unit of slip-angle tangent).</summary>
		public float BdL = 80000f;

		/// <summary>Longitudinal slip stiffness (N per unit of slip ratio).</summary>
		public float Bdm = 100000f;

		/// <summary>Friction coefficient at no load.</summary>
		public float Bdo = 1.2f;

		/// <summary>How fast friction falls with load (per N).</summary>
		public float Bdk = 0.0001f;

		/// <summary>Longitudinal friction as a share of lateral friction.</summary>
		public float BdM = 1.1f;

		/// <summary>Curve shape factor.</summary>
		public float BdN = 1.5f;

		/// <summary>Curve stiffness factor.</summary>
		public float Bdn = 0.6667f;

		/// <summary>Combined slip past which the tyre slides.</summary>
		public float BdO = 0.5f;

		/// <summary>Load added to the wheel load (N).</summary>
		public float Bdl;

		/// <summary>Normalised force for a combined slip: sin(shape * atan(stiffness * slip)).</summary>
		public float A(float slip, float shape, float stiffness)
		{
			return (float)Math.Sin(shape * Math.Atan(stiffness * slip));
		}
	}
}
