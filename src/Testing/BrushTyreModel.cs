/*
 * Computes the force that a tyre's contact patch applies on each step, using slip values and
 * tyre-curve coefficients. ComputeForces runs a fixed sequence: refresh the contact frame, sample
 * the contact-point velocity and build patch axes, turn that velocity into TanSlipAngle and
 * SlipVelocity, then map the slips through the tyre curve, cap the result and set the sliding
 * state. Slip state persists across calls in public fields, and Reset restores their defaults.
 * Attach must succeed first so that tyreCurve is set.
 */
using System;
using AchievementsAndAds;
using Client;
using J;
using Pipes;

namespace Testing
{
	public class BrushTyreModel : TyreModelBase
	{
		/// <summary>
		/// Integrated longitudinal slip used at low patch speed. It carries over between steps and
		/// is zeroed when there is no contact.
		/// </summary>
		public float DifferentialSlip;

		/// <summary>
		/// Previous lateral and longitudinal patch velocities. When MathUtil.E(previous, current)
		/// returns true, the matching slip state is scaled by SlipDecay.
		/// </summary>
		public float LastLateralVelocity;

		public float LastLongitudinalVelocity;

		public float MaxForceMultiplier;

		public float ReactionSign;

		/// <summary>
		/// Holds 1 or -1 from the sign of the patch speed. ComputeBrushForces multiplies the
		/// longitudinal force by its negative.
		/// </summary>
		public float LongitudinalSign;

		public float SlipCurveMultiplier;

		/// <summary>
		/// Integrated lateral slip used below the speed threshold; TanSlipAngle is derived from it.
		/// </summary>
		public float LateralSlipState;

		private const float SlipDecay = 0.001f;

		private DoubleVector3 patchLateral;

		private DoubleVector3 patchLongitudinal;

		/// <summary>
		/// Source of coefficients for ComputeBrushForces. It is set only by Attach, which fails
		/// when the settings carry no curve.
		/// </summary>
		private Jy tyreCurve;

		/// <summary>
		/// Velocity at the contact point, sampled in UpdatePatchFrame and read by both slip updates
		/// and by the lateral force sign.
		/// </summary>
		private DoubleVector3 velocityWorld;

		public BrushTyreModel()
		{
		}

		public override bool ComputeForces(float deltaTime, out DoubleVector3 applicationPoint, out DoubleVector3 force)
		{
			// The order matters: both slip updates read the velocity and axes that
			// UpdatePatchFrame sets, and the force step reads the slips.
			this.contactFrame = this.GetContactFrame();
			this.UpdatePatchFrame(deltaTime);
			this.UpdateLateralSlip(deltaTime);
			this.UpdateLongitudinalSlip(deltaTime);
			// Without contact, the earlier updates have already zeroed the axes and slips, so the
			// tyre reports no force and no sliding and returns false.
			if (!this.HasContact)
			{
				applicationPoint = DoubleVector3.aOu;
				force = DoubleVector3.aOu;
				this.SetSliding(false);
				this.ContactDepth = 0f;
				return false;
			}
			return this.ComputeBrushForces(deltaTime, out applicationPoint, out force);
		}

		public override bool Attach(Differential differential, TyreSettings settings)
		{
			bool attached = base.Attach(differential, settings);
			bool result;
			if (!attached)
			{
				result = false;
			}
			else
			{
				// The wheel radius comes from settings.ContactWidth. UpdateLongitudinalSlip
				// multiplies it by WheelAngularVelocity to get the wheel's surface speed.
				base.SetWheelRadius(settings.ContactWidth);
				if (settings.TyreCurve != null)
				{
					this.tyreCurve = settings.TyreCurve;
					result = true;
				}
				else
				{
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// This also runs from the TyreModelBase constructor through virtual dispatch, so these
		/// defaults are set before this class's constructor body runs.
		/// </summary>
		public override void Reset()
		{
			this.patchLateral = DoubleVector3.aOu;
			this.patchLongitudinal = DoubleVector3.aOu;
			this.velocityWorld = DoubleVector3.aOu;
			this.DifferentialSlip = 0f;
			this.LastLongitudinalVelocity = 0f;
			this.LateralSlipState = 0f;
			this.LastLateralVelocity = 0f;
			this.LongitudinalSign = 1f;
			this.ReactionSign = -1f;
			this.SlipCurveMultiplier = 1.5f;
			this.MaxForceMultiplier = 2.5f;
			base.Reset();
		}

		private void ComputePatchAxes(out DoubleVector3 longitudinal, out DoubleVector3 lateral, DoubleVector3 normal)
		{
			// Column 0 of the contact frame becomes the lateral axis and column 2 the longitudinal
			// one. Each has normal times DoubleVector3.a(axis, normal) subtracted, and then B is
			// called on it.
			DoubleMatrix3 frame = this.contactFrame;
			DoubleVector3 lateralAxis = frame.A(0);
			float projection = (float)DoubleVector3.a(lateralAxis, normal);
			lateralAxis += normal * (double)(-projection);
			lateralAxis.B();
			DoubleVector3 longitudinalAxis = frame.A(2);
			projection = (float)DoubleVector3.a(longitudinalAxis, normal);
			longitudinalAxis += normal * (double)(-projection);
			longitudinalAxis.B();
			lateral = lateralAxis;
			longitudinal = longitudinalAxis;
		}

		private bool ComputeBrushForces(float deltaTime, out DoubleVector3 applicationPoint, out DoubleVector3 force)
		{
			float latStiff = this.tyreCurve.BdL;
			float longStiff = this.tyreCurve.Bdm;
			float frictionBase = this.tyreCurve.Bdo;
			float frictionFalloff = this.tyreCurve.Bdk;
			float longFrictionRatio = this.tyreCurve.BdM;
			float curveShape = this.tyreCurve.BdN;
			float curveScale = this.tyreCurve.Bdn;
			float slideThreshold = this.tyreCurve.BdO;
			// The load used by every force term is NormalLoad plus the curve's Bdl offset. Grip
			// muY changes with that load through MathUtil.E, and muX is muY times the longitudinal
			// ratio.
			float planeReaction = this.NormalLoad + this.tyreCurve.Bdl;
			float muY = (float)(frictionBase * MathUtil.E((double)(-frictionFalloff * planeReaction)));
			float muX = muY * longFrictionRatio;
			// Slips are normalized by grip times load. For example, latStiff 10, TanSlipAngle 0.2,
			// muY 1 and planeReaction 4 give normSlipAngle 0.5.
			float normSlipAngle = latStiff * this.TanSlipAngle / (muY * planeReaction);
			float normSlipRatio = longStiff * this.SlipVelocity / (muX * planeReaction);
			float k2 = normSlipAngle * normSlipAngle + normSlipRatio * normSlipRatio;
			float slipNorm = (float)MathUtil.H((double)k2);
			// When base.c().BEL is set, values are logged as hexadecimal bit patterns from
			// BitConverter.DoubleToInt64Bits, which show the exact bits instead of rounded
			// decimals.
			if (base.c().BEL)
			{
				Logger.B(string.Format("muY={0:X}", BitConverter.DoubleToInt64Bits((double)muY)), null);
				Logger.B(string.Format("muX={0:X}", BitConverter.DoubleToInt64Bits((double)muX)), null);
				Logger.B(string.Format("planeReaction={0:X}", BitConverter.DoubleToInt64Bits((double)planeReaction)), null);
				Logger.B(string.Format("TanSlipAngle={0:X}", BitConverter.DoubleToInt64Bits((double)this.TanSlipAngle)), null);
				Logger.B(string.Format("SlipVelocity={0:X}", BitConverter.DoubleToInt64Bits((double)this.SlipVelocity)), null);
				Logger.B(string.Format("normSlipAngle={0:X}", BitConverter.DoubleToInt64Bits((double)normSlipAngle)), null);
				Logger.B(string.Format("normSlipRatio={0:X}", BitConverter.DoubleToInt64Bits((double)normSlipRatio)), null);
				Logger.B(string.Format("k2={0:X}", BitConverter.DoubleToInt64Bits((double)k2)), null);
				Logger.B(string.Format("k={0:X}", BitConverter.DoubleToInt64Bits((double)slipNorm)), null);
			}
			float latForce;
			float longForce;
			// Near-zero combined slip takes the linear stiffness-times-slip forces. The other
			// branch divides by a value built from the slips, and that value would vanish here.
			if (slipNorm < 0.0001f)
			{
				longForce = longStiff * this.SlipVelocity;
				latForce = latStiff * this.TanSlipAngle;
				if (base.c().BEL)
				{
					Logger.B("longStiff=" + longStiff + " SlipVelocity=" + this.SlipVelocity, null);
					Logger.B(string.Format("TanSlipAngle={0:X}", BitConverter.DoubleToInt64Bits((double)this.TanSlipAngle)), null);
					Logger.B(string.Format("latForce1={0:X}", BitConverter.DoubleToInt64Bits((double)latForce)), null);
				}
			}
			else
			{
				// The curve value for slipNorm, times SlipCurveMultiplier, is divided by
				// MathUtil.H of the summed squared terms and shared between longTerm and latTerm.
				// The lateral part takes the negative.
				float curveValue = this.tyreCurve.A(slipNorm, curveShape, curveScale);
				if (base.c().BEL)
				{
					Logger.B(string.Format("R={0:X} SlipCurveMulti={1:X}", BitConverter.DoubleToInt64Bits((double)curveValue), BitConverter.DoubleToInt64Bits((double)this.SlipCurveMultiplier)), null);
				}
				curveValue *= this.SlipCurveMultiplier;
				float k2Quarter = k2 / 4f;
				float longTerm = normSlipRatio * (longStiff + latStiff * k2Quarter);
				float latTerm = normSlipAngle * latStiff * (1f + k2Quarter);
				float scale = (float)(curveValue / MathUtil.H((double)(longTerm * longTerm + latTerm * latTerm)));
				float normFx = scale * longTerm;
				float normFy = -scale * latTerm;
				// Normalized forces are scaled back by the grip for each direction and by
				// planeReaction.
				latForce = normFy * muY * planeReaction;
				longForce = normFx * muX * planeReaction;
				if (base.c().BEL)
				{
					Logger.B(string.Format("normFx={0:X} muX={1:X}", BitConverter.DoubleToInt64Bits((double)normFx), BitConverter.DoubleToInt64Bits((double)muX)), null);
				}
			}
			float forceLen2 = latForce * latForce + longForce * longForce;
			// maxForce2 is the square of 0.85·muX·planeReaction times MaxForceMultiplier. With
			// planeReaction 4, muX 1 and multiplier 2.5 it is 3.4² × 2.5 = 28.9, and a forceLen2
			// of 57.8 then scales both forces by MathUtil.H(0.5).
			float maxForce = planeReaction * muX * 0.85f;
			float maxForce2 = maxForce * maxForce;
			maxForce2 *= this.MaxForceMultiplier;
			if (base.c().BEL)
			{
				Logger.B("longForce=" + longForce + " k=" + slipNorm, null);
				Logger.B(string.Format("longForce={0:X}", BitConverter.DoubleToInt64Bits((double)longForce)), null);
				Logger.B(string.Format("forceLen2={0:X}", BitConverter.DoubleToInt64Bits((double)forceLen2)), null);
				Logger.B(string.Format("maxForce={0:X}", BitConverter.DoubleToInt64Bits((double)maxForce)), null);
				Logger.B(string.Format("MaxForceMulti={0:X}", BitConverter.DoubleToInt64Bits((double)this.MaxForceMultiplier)), null);
				Logger.B(string.Format("maxForce2={0:X}", BitConverter.DoubleToInt64Bits((double)maxForce2)), null);
			}
			// Sliding and depth are cleared on every call and set again below only when the slip
			// passes the curve's threshold.
			base.SetSliding(false);
			this.ContactDepth = 0f;
			if (maxForce2 <= forceLen2 && maxForce2 > 1E-05f)
			{
				// The force is scaled by the square root of the ratio of squared magnitudes, so
				// the result lands on the limit.
				float ratio = (float)MathUtil.H((double)(maxForce2 / forceLen2));
				latForce *= ratio;
				longForce *= ratio;
			}
			// For a threshold of 0.5 and MathUtil.e(slipNorm) of 2, depth is 1 − 0.5/2 = 0.75.
			if ((double)MathUtil.e((double)slipNorm) > slideThreshold)
			{
				float depth = (float)(1.0 - (double)slideThreshold / MathUtil.e((double)slipNorm));
				base.SetSliding(true);
				this.ContactDepth = depth;
			}
			// lateralSign is -1 when DoubleVector3.a(velocityWorld, patchLateral) is positive and
			// 1 otherwise. The lateral direction therefore depends on the patch velocity and not
			// on the sign of latForce.
			float lateralSign = 1f;
			float lateralVelocity = (float)DoubleVector3.a(this.velocityWorld, this.patchLateral);
			if (lateralVelocity > 0f)
			{
				lateralSign = -1f;
			}
			DoubleVector3 lateralForce = this.patchLateral * MathUtil.e((double)latForce) * (double)lateralSign;
			// The longitudinal force is multiplied by -LongitudinalSign, which flips with the sign
			// of the patch speed.
			DoubleVector3 longitudinalForce = this.patchLongitudinal * (double)longForce * (double)(-this.LongitudinalSign);
			force = lateralForce + longitudinalForce;
			if (base.c().BEo)
			{
				string text = "x=" + BitConverter.DoubleToInt64Bits(force.aOo).ToString("X")
					+ " y=" + BitConverter.DoubleToInt64Bits(force.aOp).ToString("X")
					+ " z=" + BitConverter.DoubleToInt64Bits(force.aOP).ToString("X");
				Logger.B("forceOut=" + text, null);
			}
			applicationPoint = this.Wheel.Bcr;
			return true;
		}

		private void UpdateLateralSlip(float deltaTime)
		{
			// Without contact, all lateral slip state is zeroed so that no earlier state carries
			// into the next contact.
			if (!this.HasContact)
			{
				this.SlipAngle = 0f;
				this.TanSlipAngle = 0f;
				this.LateralSlipState = 0f;
				this.LastLateralVelocity = 0f;
			}
			else
			{
				DoubleVector3 lateral = this.patchLateral;
				DoubleVector3 longitudinal = this.patchLongitudinal;
				if (base.c().BEo)
				{
					Logger.B(string.Format("mVelWorld X={0,16:X} Y={1,16:X} Z={2,16:X}", BitConverter.DoubleToInt64Bits(this.velocityWorld.aOo), BitConverter.DoubleToInt64Bits(this.velocityWorld.aOP), BitConverter.DoubleToInt64Bits(this.velocityWorld.aOp)), null);
				}
				float lateralVelocity = (float)DoubleVector3.a(lateral, this.velocityWorld);
				float longitudinalVelocity = (float)DoubleVector3.a(longitudinal, this.velocityWorld);
				float velocitySquared = lateralVelocity * lateralVelocity + longitudinalVelocity * longitudinalVelocity;
				if (base.c().BEL)
				{
					Logger.B(string.Format("lV={0,16:X}", BitConverter.DoubleToInt64Bits((double)lateralVelocity)), null);
					Logger.B(string.Format("lU={0,16:X}", BitConverter.DoubleToInt64Bits((double)longitudinalVelocity)), null);
					Logger.B(string.Format("lVt2={0,16:X}", BitConverter.DoubleToInt64Bits((double)velocitySquared)), null);
				}
				float relaxation = 0.091f;
				float damping = 5E-06f;
				this.ReactionSign = -1f;
				// When the squared patch speed is 25 or more, the slip angle comes straight from
				// MathUtil.D of the two velocity components and the integrated state is discarded.
				if (velocitySquared >= 25f)
				{
					this.SlipAngle = (float)MathUtil.D((double)lateralVelocity, (double)longitudinalVelocity);
					this.TanSlipAngle = (float)MathUtil.h((double)this.SlipAngle);
					this.LateralSlipState = 0f;
					if (base.c().BEL)
					{
						Logger.B(string.Format("SlipAngle={0,16:X}", BitConverter.DoubleToInt64Bits((double)this.SlipAngle)), null);
						Logger.B(string.Format("TanSlipAngle={0,16:X}", BitConverter.DoubleToInt64Bits((double)this.TanSlipAngle)), null);
					}
					return;
				}
				// When MathUtil.E(LastLateralVelocity, lateralVelocity) returns true, the stored
				// state is scaled by SlipDecay before integrating.
				if (MathUtil.E((double)this.LastLateralVelocity, (double)lateralVelocity))
				{
					this.LateralSlipState *= SlipDecay;
				}
				this.LastLateralVelocity = lateralVelocity;
				float absLongitudinal = (float)MathUtil.e((double)longitudinalVelocity);
				// With LateralSlipState 0 the second term drops out. Then lateralVelocity 1 and
				// deltaTime 0.01 give a delta of about 10.99, a state of about 0.1099 and a
				// TanSlipAngle of about 0.10995 after the damping term.
				float delta = lateralVelocity / relaxation - absLongitudinal / relaxation * this.LateralSlipState;
				this.LateralSlipState += delta * deltaTime;
				this.TanSlipAngle = this.LateralSlipState + damping * delta;
				// TanSlipAngle passes through MathUtil.F(10, …) and MathUtil.e(-10, …) before
				// SlipAngle is derived from it.
				this.TanSlipAngle = (float)MathUtil.F(10.0, (double)this.TanSlipAngle);
				this.TanSlipAngle = (float)MathUtil.e(-10.0, (double)this.TanSlipAngle);
				this.SlipAngle = (float)MathUtil.I((double)this.TanSlipAngle);
				if (base.c().BEL)
				{
					Logger.B(string.Format("lDelta={0:X}", BitConverter.DoubleToInt64Bits((double)delta)), null);
					Logger.B(string.Format("TanSlipAngle={0,16:X}", BitConverter.DoubleToInt64Bits((double)this.TanSlipAngle)), null);
					Logger.B(string.Format("SlipAngle={0,16:X}", BitConverter.DoubleToInt64Bits((double)this.SlipAngle)), null);
				}
			}
		}

		private void UpdateLongitudinalSlip(float deltaTime)
		{
			if (!this.HasContact)
			{
				this.SlipVelocity = 0f;
				this.DifferentialSlip = 0f;
				return;
			}
			DoubleVector3 longitudinal = this.patchLongitudinal;
			if (base.c().BEL)
			{
				Logger.B("mVelWorld=" + this.velocityWorld + " mPatchLong=" + this.patchLongitudinal, null);
			}
			float patchSpeed = (float)DoubleVector3.a(this.velocityWorld, longitudinal);
			float wheelSpeed = this.WheelAngularVelocity * this.GetWheelRadius();
			if (patchSpeed < 0f)
			{
				this.LongitudinalSign = -1f;
			}
			else
			{
				this.LongitudinalSign = 1f;
			}
			float relaxation = 0.11f;
			// Above this threshold the slip is wheelSpeed/patchSpeed − 1, passed through
			// MathUtil.e and MathUtil.F with ±10 and then negated. For example, wheelSpeed 12 and
			// patchSpeed 10 give 0.2 before those calls.
			if ((float)MathUtil.e((double)patchSpeed) * deltaTime / relaxation > 0.5f)
			{
				float ratio = wheelSpeed / patchSpeed - 1f;
				float clamped = (float)MathUtil.e(-10.0, (double)ratio);
				clamped = (float)MathUtil.F(10.0, (double)clamped);
				this.SlipVelocity = -clamped;
				if (base.c().BEL)
				{
					Logger.B("SlipVelocity=" + this.SlipVelocity + " lLongWheelSpeed=" + wheelSpeed + "lLongPatchSpeed=" + patchSpeed, null);
				}
			}
			else
			{
				if (base.c().BEL)
				{
					Logger.B("LastLongVel=" + this.LastLongitudinalVelocity + " lLongPatchSpeed=" + patchSpeed + " DifferentialSlipVelocity=" + this.DifferentialSlip, null);
				}
				// When MathUtil.E(LastLongitudinalVelocity, patchSpeed) returns true, the stored
				// slip is negated and scaled by SlipDecay.
				if (MathUtil.E((double)this.LastLongitudinalVelocity, (double)patchSpeed))
				{
					this.DifferentialSlip = -this.DifferentialSlip * SlipDecay;
				}
				this.LastLongitudinalVelocity = patchSpeed;
				float delta;
				// The delta formula is mirrored for negative patch speed. For patchSpeed 2,
				// wheelSpeed 2.2, stored slip 0 and deltaTime 0.01, delta is −0.2/0.11 ≈ −1.82 and
				// DifferentialSlip becomes about −0.018.
				if (patchSpeed < 0f)
				{
					delta = (0f - patchSpeed + wheelSpeed) / relaxation + patchSpeed / relaxation * this.DifferentialSlip;
				}
				else
				{
					delta = (patchSpeed - wheelSpeed) / relaxation - patchSpeed / relaxation * this.DifferentialSlip;
				}
				this.DifferentialSlip += delta * deltaTime;
				this.DifferentialSlip = (float)MathUtil.e(-10.0, (double)this.DifferentialSlip);
				this.DifferentialSlip = (float)MathUtil.F(10.0, (double)this.DifferentialSlip);
				this.SlipVelocity = this.DifferentialSlip;
			}
		}

		private void UpdatePatchFrame(float deltaTime)
		{
			if (!this.HasContact)
			{
				this.patchLateral = DoubleVector3.aOu;
				this.patchLongitudinal = DoubleVector3.aOu;
				this.velocityWorld = DoubleVector3.aOu;
			}
			else
			{
				DoubleVector3 contactPosition = this.ContactPosition;
				// Velocity is taken at the contact position, and the patch axes use the wheel's
				// Bcq vector as the normal. ComputePatchAxes takes its outputs in the order
				// longitudinal, then lateral.
				this.velocityWorld = base.c().d().a(contactPosition);
				this.ComputePatchAxes(out this.patchLongitudinal, out this.patchLateral, this.Wheel.Bcq);
			}
		}
	}
}
