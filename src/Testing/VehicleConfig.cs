/*
 * Holds the tunable numbers and part settings that VehicleController reads while it builds the
 * body, wheels, drivetrain, tyres and brakes. It also gives two speed-dependent curves, one of
 * which sets how fast steering moves toward its target.
 */
using AchievementsAndAds;
using Client;
using Pipes;
namespace Testing
{
	public class VehicleConfig
	{
		public float MinSpeedForCut;
		public float AntiRollStiffnessFront;
		public J.Jl Chassis;
		public float SteerRate;
		public float SteerCenter;
		/// <summary>
		/// SetupDrivetrain copies this into the rear differential's BDj.
		/// </summary>
		public float FrontSteerLimit;
		public J.JZ.jA DriveType;
		public J.Jt TireModel = new J.Jt();
		public float AntiRollStiffnessRear = 5000f;
		public DoubleVector3 BodySize = DoubleVector3.aOu;
		public float FrontalArea = 0.21780002f;
		public float DragCoefficientBase = 0.6f;
		public float DownforceFactor = 1.2f;
		public float CornerStiffness = 0.9f;
		public float MaxBrakeForce = 40000f;
		public J.JV Brakes = new J.JV();
		public float Epsilon = 1e-07f;
		public DoubleVector3 CenterOfMass = DoubleVector3.aOu;
		public DoubleVector3 SeatPosition = new DoubleVector3(0d, 1.600000023841858, 0d);
		public float SlipAngleLimit = 0.3f;
		public DoubleVector3 WheelAnchor = DoubleVector3.aOu;
		public J.JW Suspension = new J.JW();
		public DoubleVector3 Pivot = DoubleVector3.aOu;
		public DoubleVector3 RoofPoint = new DoubleVector3(0d, 3.0999999046325684, 0d);
		public DoubleVector3 TrailerPivot = DoubleVector3.aOu;
		public DoubleVector3 DriverOffset = new DoubleVector3(0d, 0.675000011920929, 2.200000047683716);
		public float VehicleMass = 1600f;
		public DoubleVector3 Offset = DoubleVector3.aOu;
		public float MaxBrakeRate = 6f;
		public float MaxSteerRate = 5f;
		public DoubleVector3 ReferencePoint = DoubleVector3.aOu;
		public DoubleVector3 ExhaustPoint = DoubleVector3.aOu;
		public DoubleVector3 MirrorOffset = new DoubleVector3(0d, 1.600000023841858, 0d);
		public J.JY DriveSettings = new J.JY();
		public float FinalDriveRatio = 1f;
		public float GripLow = 35f;
		public float GripHigh = 10f;
		public float SlipLow = 180f;
		public float SlipHigh = 80f;
		public float LoadSensitivityEnd = 180f;
		public float LoadSensitivityStart = 180f;
		/// <summary>
		/// Sets the body's inertia; when all three components are 0, BodySize is used instead.
		/// </summary>
		public DoubleVector3 BodyBounds = new DoubleVector3(1.899999976158142, 1.3200000524520874, 4.800000190734863);
		public J.JZ GearboxSettings = new J.JZ();
		public TyreSettings EngineSettings = new TyreSettings();
		/// <summary>
		/// Needs at least four entries. Indices 0 and 1 are tied to the front differential and
		/// brake shaft, and 2 and 3 to the rear.
		/// </summary>
		public DoubleVector3[] WheelPositions = new DoubleVector3[]
		{
			new DoubleVector3(-1d, 0d, 1.5),
			new DoubleVector3(1d, 0d, 1.5),
			new DoubleVector3(-1d, 0d, -1.5),
			new DoubleVector3(1d, 0d, -1.5)
		};

		/// <summary>
		/// Maps speed onto a blend between LoadSensitivityStart and LoadSensitivityEnd, passes it
		/// through MathUtil.F with 1 and MathUtil.e with 0, then through MathUtil.L of blend·π/2,
		/// and mixes GripLow and GripHigh. A blend of 0 gives 35 and a blend of 1 gives 10. When
		/// Start equals End the denominator is zero, so blend becomes an infinity or NaN first.
		/// </summary>
		public float GetPeakGrip(float speed)
		{
			float blend = (speed - LoadSensitivityStart) / (LoadSensitivityEnd - LoadSensitivityStart);
			blend = (float)MathUtil.F(1d, (double)blend);
			blend = (float)MathUtil.e(0d, (double)blend);
			blend = (float)MathUtil.L(blend * 3.1415926535 / 2d);
			float grip = GripLow * (1f - blend) + GripHigh * blend;
			return grip;
		}

		/// <summary>
		/// Uses the same curve as GetPeakGrip but mixes SlipLow (180) and SlipHigh (80).
		/// UpdateSteering multiplies the result by the time step to get its steering step.
		/// </summary>
		public float GetSlipLimit(float speed)
		{
			float blend = (speed - LoadSensitivityStart) / (LoadSensitivityEnd - LoadSensitivityStart);
			blend = (float)MathUtil.F(1d, (double)blend);
			blend = (float)MathUtil.e(0d, (double)blend);
			blend = (float)MathUtil.L(blend * 3.1415926535 / 2d);
			float slip = SlipLow * (1f - blend) + SlipHigh * blend;
			return slip;
		}
	}
}
