/*
 * Drives a skier's Animation component from the status that skier.D() returns and from the input
 * fields that callers set. Update advances smoothed targets for lean, steer, lean weight, crouch
 * and spin, saving the previous values first. Animate zeroes every state, handles status changes
 * for the start and finish clips and the missed-flag overlay, then calls Blend. Blend interpolates
 * between the previous and current targets by frameTime and spreads weights over a grid of cycle
 * states and jump states. SkierSnapshot copies this state out and writes it back.
 */
namespace Physics
{
	#region using

	using System.Collections.Generic;
	using UnityEngine;

	#endregion

	public class SkierAnimator
	{
		// Start animation.
		protected const string PrepareClip = "start_prepare";
		protected const string StartClip = "start";
		/// <summary>
		/// Seconds into the start clip after which the cycle blend starts fading in over
		/// StartFadeTime.
		/// </summary>
		protected const float StartBlendTime = 3.3F;
		protected const float UnitWeight = 1.0F;
		private const float StartFadeTime = 1.0F;
		// Finish animation.
		protected const string FinishWinClip = "finish_win";
		protected const string FinishWinAltClip = "finish_win2";
		protected const string FinishLooseClip = "finish_loose";
		protected const string FinishLooseAltClip = "finish_loose2";
		protected const string FinishLooseThirdClip = "finish_loose3";
		/// <summary>
		/// A quarter second; Animate multiplies finishTimer by 4, so the finish clip weight reaches
		/// 1 exactly at this time.
		/// </summary>
		private const float FinishFadeTime = 1.0F / 4F;
		// Side animation.
		private const float FlagFadeInTime = 1.0F / 4F;
		protected const string MissedFlagLeftClip = "missed_flag_left";
		protected const string MissedFlagRightClip = "missed_flag_right";
		protected const string BindPoseClip = "bind_pose";

		/// <summary>
		/// Missed-flag overlay states: Begin starts the clip, FadingIn raises its weight, Waiting
		/// lets it play, FadingOut lowers it, and Idle means no overlay is running.
		/// </summary>
		private enum FlagPhase
		{
			Idle, Begin, FadingIn, Waiting, FadingOut
		}
		private FlagPhase flagPhase = FlagPhase.Idle;

		/// <summary>
		/// Clip names tried as cycle states run from 10 to 156. GridStateCount is the size of one
		/// layer of the blend grid: 3 weight rows by 3 side columns by 2 lean levels.
		/// </summary>
		protected const int MinCycleIndex = 10;
		protected const int GridStateCount = 18;
		protected const int MaxCycleIndex = 156;

		/// <summary>
		/// MaxLeanWeight and MinLeanWeight clamp leanWeight in the air and MaxLean caps lean there;
		/// MinLeanWeight also scales the ground jump time in Blend.
		/// </summary>
		private const float MaxLeanWeight = 0.85F;
		private const float MinLeanWeight = 0.1F;
		private const float MaxLean = 0.7F;
		private readonly float leanSpeed = 1.0F;
		private readonly float targetLeanSpeed = 5.0F;
		private readonly float crouchSpeed = 0.75F;
		private readonly float turnSpeed = 4.0F;
		protected float steerSpeed = 1.5F;
		/// <summary>
		/// Smoothed spin in 0.5..1, used to split weight between the two grid layers when
		/// smoothCarve is on.
		/// </summary>
		private float spinAmount = 0.5F;

		#region Inputs
		public bool useCurveLean;
		public float targetLean;
		public bool isPumping;
		public float tiltInput;
		public float speedInput;
		public Vector3 skierVelocity;
		public float turnInput;
		public float turnTarget;
		public float lastLean;
		public bool jumpPressed;
		public bool leftMissed;
		public bool airborne;
		public bool smoothCarve;
		public bool useDigitalSteer = true;
		#endregion

		#region Animations
		private string finishClip;
		private string flagClip;
		private float flagTimer;
		protected float lean;
		private float leanRamp;
		protected float prevLean;
		protected float leanAux;
		private float finishTimer;
		protected float leanWeight;
		protected float prevLeanWeight;
		protected float crouch;
		// Jump states: left, middle and right.
		protected AnimationState jumpLeftState;
		protected AnimationState jumpMidState;
		protected AnimationState jumpRightState;
		private AnimationState[] jumpStates;
		protected float prevCrouch;
		protected float steer;
		protected float prevSteer;
		private float flagEndTime;
		protected float animBlend;
		protected Skier.SkierStatus status;
		protected float prevSpinAmount;
		protected Skier skier;
		protected AnimationState[] cycleStates;
		protected GameObject skierRoot;
		protected bool startComplete;
		private float steerInput;
		private bool hasJumpGrid;
		#endregion

		public SkierAnimator(Skier skier)
		{
			this.skier = skier;
			skierRoot = this.skier.qy.SkierAnimationRoot.gameObject;
			List<AnimationState> states = new List<AnimationState>();
			// Only clips that exist are kept, so a cycleStates index is the position among the
			// found clips, not the numeric name; a gap in the names shifts every later index that
			// Blend uses.
			for (int i = MinCycleIndex; i <= MaxCycleIndex; i++)
			{
				if (skierRoot.GetComponent<Animation>()[i.ToString()] != null)
				{
					states.Add(skierRoot.GetComponent<Animation>()[i.ToString()]);
				}
			}
			cycleStates = states.ToArray();
			// A jump0_0 clip selects the 3 by 3 jump grid named jump{row}_{column}; otherwise
			// three single jump clips are used.
			if (skierRoot.GetComponent<Animation>().GetClip("jump0_0") != null)
			{
				hasJumpGrid = true;
				List<AnimationState> jumps = new List<AnimationState>();
				for (int row = 0; row < 3; row++)
				{
					for (int column = 0; column < 3; column++)
					{
						jumps.Add(skierRoot.GetComponent<Animation>()["jump" + row + "_" + column]);
					}
				}
				jumpStates = jumps.ToArray();
			}
			else
			{
				jumpLeftState = skierRoot.GetComponent<Animation>()["jump0"];
				jumpMidState = skierRoot.GetComponent<Animation>()["jump1"];
				jumpRightState = skierRoot.GetComponent<Animation>()["jump2"];
			}
			Reset();
		}

		public float InvertedLean()
		{
			return 1.0F - leanWeight;
		}

		public float Steer()
		{
			return steer;
		}

		public void StopAllAnimations()
		{
			foreach (var i in cycleStates)
			{
				i.enabled = false;
				i.weight = 0F;
			}

			if (hasJumpGrid)
			{
				for (int i = 0; i < jumpStates.Length; i++)
				{
					jumpStates[i].enabled = false;
					jumpStates[i].weight = 0F;
				}
			}
			else
			{
				jumpLeftState.weight = 0;
				jumpLeftState.enabled = false;
				jumpLeftState.speed = 0;
				jumpMidState.weight = 0;
				jumpMidState.enabled = false;
				jumpMidState.speed = 0;
				jumpRightState.weight = 0;
				jumpRightState.enabled = false;
				jumpRightState.speed = 0;
			}
		}

		public void Animate(float deltaTime, float frameTime)
		{
			// Every state is zeroed each call, so Blend must re-enable and re-weight each state it
			// wants; a state it skips stays off.
			StopAllAnimations();
			Skier.SkierStatus current = skier.D();
			// While crashing nothing is blended, so all cycle and jump weights stay at the zero
			// set by StopAllAnimations.
			if (current == Skier.SkierStatus.CRASHING || current == Skier.SkierStatus.FINISHEDCRASH)
			{
				StopSpecialAnimations();
				return;
			}
			if (current != status)
			{
				if (current == Skier.SkierStatus.BEFORE_START)
				{
					animBlend = 0.0F;
					skierRoot.GetComponent<Animation>()[PrepareClip].enabled = true;
					skierRoot.GetComponent<Animation>()[PrepareClip].weight = 1.0F;
					skierRoot.GetComponent<Animation>().Play(PrepareClip);
				}
				else if (current == Skier.SkierStatus.STARTANIMATION)
				{
					animBlend = 0.0F;
					skierRoot.GetComponent<Animation>().Stop(PrepareClip);
					skierRoot.GetComponent<Animation>()[PrepareClip].enabled = false;
					skierRoot.GetComponent<Animation>()[PrepareClip].weight = 0.0F;
					skierRoot.GetComponent<Animation>()[StartClip].enabled = true;
					skierRoot.GetComponent<Animation>()[StartClip].weight = 1.0F;
					skierRoot.GetComponent<Animation>().Play(StartClip);
				}
				else if (current == Skier.SkierStatus.RACING)
				{
					// Going straight from BEFORE_START to RACING skips the start clip and gives
					// the cycle blend full weight at once.
					if (status == Skier.SkierStatus.BEFORE_START)
					{
						animBlend = 1.0F;
						startComplete = true;
					}
				}
				else if (current == Skier.SkierStatus.FINISHANIMATION)
				{
					finishTimer = 0.0F;
					animBlend = 0.0F;
					// Airborne with digital steer picks one of two win clips, and airborne without
					// it one of three loose clips; Random.Range with int bounds excludes the upper
					// one. On the ground the choice is win or loose by useDigitalSteer alone.
					if (airborne)
					{
						if (useDigitalSteer)
						{
							int pick = Random.Range(0, 2);
							finishClip = pick == 0 ? FinishWinClip : FinishWinAltClip;
						}
						else
						{
							int pick = Random.Range(0, 3);
							switch (pick)
							{
								case 0:
									finishClip = FinishLooseClip;
									break;
								case 1:
									finishClip = FinishLooseAltClip;
									break;
								case 2:
									finishClip = FinishLooseThirdClip;
									break;
							}
						}
					}
					else
					{
						finishClip = useDigitalSteer ? FinishWinClip : FinishLooseClip;
					}
					skierRoot.GetComponent<Animation>()[finishClip].enabled = true;
					skierRoot.GetComponent<Animation>()[finishClip].weight = 1.0F;
					skierRoot.GetComponent<Animation>().Play(finishClip);
				}
			}
			status = current;
			// Fades the start clip out; e.g. at 3.8 s into it, animBlend is (3.8 - 3.3) / 1 = 0.5
			// and the start clip weight is 0.5. Once the clip stops playing, the cycle blend takes
			// full weight.
			if (status >= Skier.SkierStatus.RACING && !startComplete)
			{
				if (skierRoot.GetComponent<Animation>().IsPlaying(StartClip))
				{
					float time = skierRoot.GetComponent<Animation>()[StartClip].time;
					if (time > StartBlendTime)
					{
						animBlend = (time - StartBlendTime) / StartFadeTime;
						animBlend = Mathf.Min(animBlend, 1.0F);
						skierRoot.GetComponent<Animation>()[StartClip].weight = 1.0F - animBlend;
					}
				}
				else
				{
					skierRoot.GetComponent<Animation>()[StartClip].enabled = false;
					skierRoot.GetComponent<Animation>()[StartClip].weight = 0.0F;
					animBlend = 1.0F;
					startComplete = true;
				}
			}
			// E.g. 0.1 s after the finish begins, the finish clip weight is 0.4 and animBlend is
			// 0.6; after 0.25 s animBlend is 0 and Blend is skipped.
			if (current == Skier.SkierStatus.FINISHANIMATION && finishTimer < FinishFadeTime)
			{
				finishTimer += deltaTime;
				finishTimer = Mathf.Min(FinishFadeTime, finishTimer);
				float weight = 4.0F * finishTimer;
				skierRoot.GetComponent<Animation>()[finishClip].weight = weight;
				animBlend = 1.0F - weight;
			}
			// The flag overlay only advances while airborne; a jump press is consumed here and
			// only starts an overlay when none is running.
			if (airborne)
			{
				if (jumpPressed)
				{
					jumpPressed = false;
					if (flagPhase == FlagPhase.Idle)
					{
						flagPhase = FlagPhase.Begin;
						flagClip = leftMissed ? MissedFlagLeftClip : MissedFlagRightClip;
					}
				}
				UpdateFlagAnimation(deltaTime);
			}
			if (animBlend > 0.0F)
			{
				Blend(deltaTime, frameTime);
			}
		}

		public void Reset()
		{
			lean = 0.0F;
			prevLean = lean;
			leanAux = 0.0F;
			steer = 0.0F;
			prevSteer = steer;
			// Neutral lean weight; on the ground Blend maps 0.5 to row 1 with factor 0.75 and row
			// 2 with 0.25.
			leanWeight = 0.5F;
			prevLeanWeight = leanWeight;
			steerInput = 0.0F;
			StopSpecialAnimations();
		}

		public void Update(float detlaTime)
		{
			UpdateTargets(detlaTime);
		}

		#region Animation blend thresholds.
		/// <summary>
		/// Maps targetLean in 0..1 to a lean weight: a quadratic ease from 0 to MaxLean over the
		/// first half, then linear from MaxLean to MaxLeanWeight. E.g. 0.25 gives (1 - 0.5²) * 0.7
		/// = 0.525 and 0.75 gives 0.775; both branches give 0.7 at 0.5.
		/// </summary>
		private float LeanCurve(float t)
		{
			float t0;
			if (t < 0.5F)
			{
				float v = 1.0F - t * 2.0F;  // 1 to 0
				v = 1.0F - v * v;
				t0 = v * MaxLean;
			}
			else
			{
				float z = (t - 0.5F) * 2.0F;
				t0 = MaxLeanWeight * z + MaxLean * (1.0F - z);
			}
			return t0;
		}
		#endregion

		#region Special Animations
		private void StopSpecialAnimations()
		{
			skierRoot.GetComponent<Animation>().Stop(PrepareClip);
			skierRoot.GetComponent<Animation>().Stop(StartClip);
			skierRoot.GetComponent<Animation>().Stop(BindPoseClip);
			// flagClip is null until the first missed-flag press, so before that there is no
			// overlay clip to stop.
			if (!string.IsNullOrEmpty(flagClip))
			{
				skierRoot.GetComponent<Animation>().Stop(flagClip);
				skierRoot.GetComponent<Animation>()[flagClip].weight = 0;
				skierRoot.GetComponent<Animation>()[flagClip].enabled = false;
			}
			flagPhase = FlagPhase.Idle;
		}

		private void UpdateFlagAnimation(float m)
		{
			if (flagPhase == FlagPhase.Idle)
			{
				return;
			}
			switch (flagPhase)
			{
				// The clip starts two frames in, at weight zero, and the overlay is set to end one
				// second before the clip's end.
				case FlagPhase.Begin:
					flagPhase = FlagPhase.FadingIn;
					flagTimer = FlagFadeInTime;
					skierRoot.GetComponent<Animation>()[flagClip].weight = 0;
					skierRoot.GetComponent<Animation>()[flagClip].time = 1.0F / skierRoot.GetComponent<Animation>()[flagClip].clip.frameRate * 2.0F;
					skierRoot.GetComponent<Animation>()[flagClip].enabled = true;
					flagEndTime = skierRoot.GetComponent<Animation>()[flagClip].length - 1.0F;
					skierRoot.GetComponent<Animation>().Play(flagClip);
					break;
				case FlagPhase.FadingIn:
					flagTimer -= m;
					if (flagTimer <= 0)
					{
						flagTimer = 0.0F;
						flagPhase = FlagPhase.Waiting;
					}
					// Linear fade-in: the weight goes from 0 to 1 over FlagFadeInTime (0.25 s).
					float x = 1.0F - flagTimer / FlagFadeInTime;
					skierRoot.GetComponent<Animation>()[flagClip].weight = x;
					break;
				case FlagPhase.Waiting:
					bool isPlay = skierRoot.GetComponent<Animation>().IsPlaying(flagClip);
					if (!isPlay || skierRoot.GetComponent<Animation>()[flagClip].time >= flagEndTime)
					{
						flagPhase = FlagPhase.FadingOut;
						// If the clip has already stopped, the timer is 0 and the next call ends
						// the overlay at once; otherwise the weight fades from 1 over one second.
						flagTimer = isPlay ? 1 : 0;
					}
					break;
				case FlagPhase.FadingOut:
					flagTimer -= m;
					if (flagTimer <= 0)
					{
						flagTimer = 0.0F;
						flagPhase = FlagPhase.Idle;
						skierRoot.GetComponent<Animation>()[flagClip].weight = 0;
						skierRoot.GetComponent<Animation>()[flagClip].enabled = false;
					}
					else
					{
						float t = flagTimer / 1.0F;
						skierRoot.GetComponent<Animation>()[flagClip].weight = t;
					}
					break;
			}
		}
		#endregion

		#region Animation control.
		private void UpdateTargets(float deltaTime)
		{
			// Previous values are saved first so Blend can interpolate from the last step to this
			// one.
			prevLeanWeight = leanWeight;
			prevSteer = steer;
			prevLean = lean;
			prevCrouch = crouch;
			prevSpinAmount = spinAmount;

			if (!airborne)
			{
				// Side movement
				float vv = targetLean;
				if (vv != leanWeight)
				{
					// Exponential approach to targetLean at about 5 per second, capped at a full
					// step; e.g. deltaTime 0.02 moves leanWeight 10% of the remaining gap.
					float tt = Mathf.Min(targetLeanSpeed * deltaTime, 1.0F);
					leanWeight = Mathf.Lerp(leanWeight, vv, tt);
					leanWeight = Mathf.Min(leanWeight, 1.0F);
					leanWeight = Mathf.Max(leanWeight, 0.0F);
				}
				// Steering
				if (steerInput != turnTarget)
				{
					// steerInput moves toward turnTarget at a constant 4 per second without
					// overshoot; e.g. at deltaTime 0.02 the step is 0.08, and a remaining gap of
					// 0.05 is taken whole.
					float speed = turnSpeed * deltaTime;
					speed *= steerInput < turnTarget ? 1 : -1;
					float delta = turnTarget - steerInput;
					// Clip target.
					if (Mathf.Abs(delta) < Mathf.Abs(speed))
					{
						speed = delta;
					}
					steerInput += speed;
					steerInput = Mathf.Clamp(steerInput, -1.0F, 1.0F);
				}
				// The lean target is whichever of turnInput and steerInput has the larger
				// magnitude; tempTarget keeps its sign for the steer target below.
				float tempTarget = turnInput;
				float aa = Mathf.Abs(turnInput);
				float bb = Mathf.Abs(steerInput);
				if (aa < bb)
				{
					aa = bb;
					tempTarget = steerInput;
				}

				if (aa != lean)
				{
					// Lean falls twice as fast as it rises and is kept within 0.3..1 on the
					// ground.
					float speed_d = aa < lean ? leanSpeed * 2.0F : leanSpeed;

					float t = Mathf.Min(speed_d * deltaTime, 1.0F);
					lean = Mathf.Lerp(lean, aa, t);
					lean = Mathf.Min(lean, 1.0F);
					lean = Mathf.Max(lean, 0.3F);
				}

				// The steer target is the negated difference of tilt and turn; e.g. tilt 0.2 and
				// turn -0.3 give -0.5.
				float tg = (tiltInput - tempTarget) * -1;
				if (tg != steer)
				{
					float t2 = Mathf.Min(steerSpeed * deltaTime, 1.0F);
					steer = Mathf.Lerp(steer, tg, t2);
					steer = Mathf.Min(steer, 1.0F);
					steer = Mathf.Max(steer, -1.0F);
				}
			}
			else
			{
				// Steering left/right.
				bool hasLeft = (turnTarget < 0.0F || turnInput < -0.3F);
				bool hasRight = (turnTarget > 0.0F || turnInput > 0.3F);

				// In the air, lean is driven by a ramp. Without side input the ramp falls by 0.5
				// per second and shrinks lean by that fraction; with side input it grows by 0.2
				// per second and moves lean toward 1. Lean is then capped at MaxLean.
				if (!hasLeft && !hasRight)
				{
					if (leanRamp > 0)
						leanRamp = 0;

					leanRamp -= deltaTime * 0.5F;
					lean += lean * leanRamp;
					leanRamp = Mathf.Max(leanRamp, -1);
				}
				else
				{
					if (leanRamp < 0.0f)
						leanRamp = 0.0f;

					leanRamp += deltaTime * 0.2F;
					lean += (1.0F - lean) * leanRamp;
					leanRamp = Mathf.Min(leanRamp, 1.0F);
				}

				lean = Mathf.Min(lean, MaxLean);
				lean = Mathf.Max(lean, 0.0F);

				// In the air, steer follows the negated tilt with no smoothing.
				float tg2 = tiltInput * -1;
				if (tg2 != steer)
				{
					steer = tg2;
					steer = Mathf.Min(steer, 1.0F);
					steer = Mathf.Max(steer, -1.0F);
				}

				// Side back and forward leaning.
				float t3;
				if (useCurveLean)
				{
					t3 = LeanCurve(targetLean);
				}
				else
				{
					// Without the curve, leanWeight climbs from its previous value at 0.8 per
					// second, or 3.2 per second while below 0.5, and stays within
					// MinLeanWeight..MaxLeanWeight.
					float rate = 0.8F;
					if (prevLeanWeight < 0.5F)
					{
						rate *= 4F;
					}
					t3 = prevLeanWeight + deltaTime * rate;
				}
				if (t3 != leanWeight)
				{
					leanWeight = t3;
					leanWeight = Mathf.Min(leanWeight, MaxLeanWeight);
					leanWeight = Mathf.Max(leanWeight, MinLeanWeight);
				}
			}

			// Crouch rises at 1.5 per second while pumping and falls at 3 per second otherwise,
			// staying within 0..1.
			crouch += isPumping ? crouchSpeed * deltaTime * 2 : -crouchSpeed * deltaTime * 4;
			crouch = Mathf.Min(crouch, 1.0F);
			crouch = Mathf.Max(crouch, 0.0F);

			if (smoothCarve)
			{
				// Exponential smoothing toward the absolute speed input with a 3% factor per call,
				// kept within 0.5..1.
				spinAmount = spinAmount * 0.970f + 0.03f * Mathf.Abs(speedInput);
				spinAmount = Mathf.Max(spinAmount, 0.5f);
				spinAmount = Mathf.Min(spinAmount, 1.0f);
			}
		}

		void Blend(float deltaTime, float frameTime)
		{
			// Interpolate
			float weight = Mathf.Lerp(prevLeanWeight, leanWeight, frameTime);
			// frameTime is the fraction from the previous Update values to the current ones, so 0
			// shows the previous step and 1 shows the current one.
			float steering = Mathf.Lerp(prevSteer, steer, frameTime);
			float leaning = Mathf.Lerp(prevLean, lean, frameTime);
			float crouching = Mathf.Lerp(prevCrouch, crouch, frameTime);
			float spin = Mathf.Lerp(spinAmount, prevSpinAmount, frameTime);

			// Negative steering blends columns 0 and 1 and positive steering blends columns 1 and
			// 2, so column 1 is straight. E.g. steering -0.25 gives 0.25 to column 0 and 0.75 to
			// column 1; steering 0.4 gives 0.6 to column 1 and 0.4 to column 2.
			float sideFactor = steering < 0.0F ? -steering : 1.0F - steering;
			int sideStride = 3;
			int sideIndex = steering < 0.0F ? 0 : 1;

			float weightFactor = weight;
			int weightIndex;
			int weightStride = 1;
			// In the air the weight is split into two equal cells over rows 0..2. On the ground
			// the first third maps to rows 0 and 1, and the rest, twice as wide, maps to rows 1
			// and 2. E.g. a ground weight of 0.6 gives scaled 1.8, row 1 factor 0.6 and row 2
			// factor 0.4.
			if (airborne)
			{
				int cells = 2;
				float scaled = cells * weightFactor;
				weightIndex = scaled <= 1.0F ? 0 : 1;
				weightFactor = 1.0F - (scaled - weightIndex);
			}
			else
			{
				int cells = 3;
				float scaled = cells * weightFactor;
				weightIndex = scaled <= 1.0F ? 0 : 1;
				float span = scaled <= 1.0F ? 1 : 2;
				weightFactor = 1.0F - (scaled - weightIndex) / span;
			}
			float jumpWeightFactor = weightFactor;

			// While the flag overlay fades out, leaning is pushed up by twice the remaining fade
			// time, capped at 1.
			if (flagPhase == FlagPhase.FadingOut)
			{
				leaning += 2.0F * (flagTimer / 1.0F);
				leaning = Mathf.Min(1.0F, leaning);
			}

			float leanFactor = 1.0F - leaning;
			int leanStride = 9;
			float spinFactor = 1.0F - spin;
			int spinStride = GridStateCount;
			// Multilinear blend: each factor weights the lower index and is flipped to 1 - factor
			// for the upper one, so after two passes it is back at its start value. The index is
			// row + 3 * column + 9 * lean, plus 18 per layer; without smoothCarve only the second
			// block of 18 is used.
			for (int leanIndex = 0; leanIndex <= 1; leanIndex++)
			{
				for (int row = weightIndex; row <= weightIndex + 1; row++)
				{
					for (int column = sideIndex; column <= sideIndex + 1; column++)
					{
						for (int layer = 0; layer <= (smoothCarve ? 1 : 0); layer++)
						{
							int index = row * weightStride + column * sideStride + leanIndex * leanStride;
							// The crouch share is taken from the cycle states here and given to
							// the jump states below, while animBlend scales everything for the
							// start and finish fades.
							float cellWeight = sideFactor * weightFactor * leanFactor * (1.0F - crouching) * animBlend;
							if (smoothCarve)
							{
								index += layer * spinStride;
								cellWeight *= spinFactor;
							}
							else
							{
								index += GridStateCount;
							}
							// An index past the found clips is logged rather than thrown, so a
							// missing cycle clip just drops its share of the weight.
							if (index < cycleStates.Length)
							{
								AnimationState state = cycleStates[index];
								if (cellWeight > 0.0F)
								{
									state.enabled = true;
									state.time = airborne ? 0.0F : 1.0F;
									state.weight = cellWeight;
								}
							}
							else
							{
								Client.Logger.Error("Animation not found: " + index, null);
							}
							spinFactor = 1.0F - spinFactor;
						}
						sideFactor = 1.0F - sideFactor;
					}
					weightFactor = 1.0F - weightFactor;
				}
				leanFactor = 1.0F - leanFactor;
			}

			if (crouching > 0.0F)
			{
				if (!hasJumpGrid)
				{
					// Three-clip jump: half the steering goes to the side clip and the rest to the
					// middle one; e.g. steering -0.6 gives middle 0.7 and left 0.3, times crouch
					// and animBlend. The sample time is the weight times 0.5 in the air, or times
					// MinLeanWeight on the ground.
					float jumpWeight = weight;
					float jumpTime = airborne ? jumpWeight * 0.5F : jumpWeight * MinLeanWeight;
					float side = steering / 2.0F;
					float mid = 1.0F - Mathf.Abs(side);
					float left = Mathf.Max(-side, 0.0F);
					float right = Mathf.Max(side, 0.0F);
					if (mid > 0.0F)
					{
						jumpMidState.time = jumpTime;
						jumpMidState.weight = mid * crouching * animBlend;
						jumpMidState.enabled = true;
					}
					if (left > 0.0F)
					{
						jumpLeftState.time = jumpTime;
						jumpLeftState.weight = left * crouching * animBlend;
						jumpLeftState.enabled = true;
					}
					if (right > 0.0F)
					{
						jumpRightState.time = jumpTime;
						jumpRightState.weight = right * crouching * animBlend;
						jumpRightState.enabled = true;
					}
				}
				else
				{
					// Jump grid: rows follow the side columns and columns follow the weight rows,
					// reusing the factors from above; the index row * 3 + column stays below 9.
					sideFactor = steering < 0.0F ? -steering : 1.0F - steering;
					weightFactor = jumpWeightFactor;
					for (int row = sideIndex; row <= sideIndex + 1; row++)
					{
						for (int column = weightIndex; column <= weightIndex + 1; column++)
						{
							float cellWeight = sideFactor * weightFactor * crouching * animBlend;
							int index = row * 3 + column;
							if (index < jumpStates.Length)
							{
								AnimationState state = jumpStates[index];
								if (cellWeight > 0.0F)
								{
									state.enabled = true;
									state.time = 0.0F;
									state.weight = cellWeight;
								}
							}
							else
							{
								Client.Logger.Error("Jump Animation not found: jump" + row + "_" + column, null);
							}
							weightFactor = 1.0F - weightFactor;
						}
						sideFactor = 1.0F - sideFactor;
					}
				}
			}
		}

		#endregion

		#region Serialization

		/// <summary>
		/// Holds the three mode flags, the finish clip and its play time, and the blend values, so
		/// they can be written back into an animator later.
		/// </summary>
		public struct SkierSnapshot
		{
			public bool useDigitalSteer;
			public bool airborne;
			public bool smoothCarve;
			private string finishClip;
			private float lean;
			private float leanRamp;
			private float prevLean;
			private float leanAux;
			private float finishTimer;
			private float leanWeight;
			private float prevLeanWeight;
			private float crouch;
			private float prevCrouch;
			private float steer;
			private float prevSteer;
			private float animBlend;
			private Skier.SkierStatus status;
			private float spinAmount;
			private float prevSpinAmount;
			private bool startComplete;
			private float steerInput;
			private float finishClipTime;

			public void Restore(SkierAnimator animator)
			{
				animator.useDigitalSteer = useDigitalSteer;
				animator.airborne = airborne;
				animator.smoothCarve = smoothCarve;
				// A finish clip that is playing now but absent from the snapshot is stopped, so it
				// does not linger after the restore.
				if (!string.IsNullOrEmpty(animator.finishClip)
					&& string.IsNullOrEmpty(finishClip))
				{
					animator.skierRoot.GetComponent<Animation>()[animator.finishClip].enabled = false;
					animator.skierRoot.GetComponent<Animation>()[animator.finishClip].weight = 0;
					animator.skierRoot.GetComponent<Animation>().Stop(animator.finishClip);
				}
				animator.finishClip = finishClip;
				// The snapshot's finish clip restarts at the captured time with full weight.
				if (!string.IsNullOrEmpty(finishClip))
				{
					animator.skierRoot.GetComponent<Animation>()[finishClip].time = finishClipTime;
					animator.skierRoot.GetComponent<Animation>()[finishClip].enabled = true;
					animator.skierRoot.GetComponent<Animation>()[finishClip].weight = 1;
					animator.skierRoot.GetComponent<Animation>().Play(finishClip);
				}

				animator.lean = lean;
				animator.leanRamp = leanRamp;
				animator.prevLean = prevLean;
				animator.leanAux = leanAux;
				animator.finishTimer = finishTimer;
				animator.leanWeight = leanWeight;
				animator.prevLeanWeight = prevLeanWeight;
				animator.crouch = crouch;
				animator.prevCrouch = prevCrouch;
				animator.steer = steer;
				animator.prevSteer = prevSteer;
				animator.animBlend = animBlend;
				animator.status = status;
				animator.spinAmount = spinAmount;
				animator.prevSpinAmount = prevSpinAmount;
				animator.startComplete = startComplete;
				animator.steerInput = steerInput;
			}

			/// <summary>
			/// Captures the animator state.
			/// </summary>
			/// <param name="animator">Animator instance.</param>
			public void Capture(SkierAnimator animator)
			{
				useDigitalSteer = animator.useDigitalSteer;
				airborne = animator.airborne;
				smoothCarve = animator.smoothCarve;
				finishClip = animator.finishClip;
				// The clip time is only read when a finish clip is set; otherwise finishClipTime
				// keeps its earlier value.
				if (!string.IsNullOrEmpty(finishClip))
				{
					finishClipTime = animator.skierRoot.GetComponent<Animation>()[finishClip].time;
				}

				lean = animator.lean;
				leanRamp = animator.leanRamp;
				prevLean = animator.prevLean;
				leanAux = animator.leanAux;
				finishTimer = animator.finishTimer;
				leanWeight = animator.leanWeight;
				prevLeanWeight = animator.prevLeanWeight;
				crouch = animator.crouch;
				prevCrouch = animator.prevCrouch;
				steer = animator.steer;
				prevSteer = animator.prevSteer;
				animBlend = animator.animBlend;
				status = animator.status;
				spinAmount = animator.spinAmount;
				prevSpinAmount = animator.prevSpinAmount;
				startComplete = animator.startComplete;
				steerInput = animator.steerInput;
			}
		}

		#endregion
	}
}
