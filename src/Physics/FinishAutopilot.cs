/*
 * Steers a skier's board along a route segment at the finish or, when no segment is found, waits
 * one second and places the skier at finishTarget. Update runs Start once, which picks the segment
 * whose a(0) point lies nearest the skier and forces the muscle animation. Each later call then
 * either advances the fall with UpdateFall or counts down toward finishTarget. The fall blends a
 * straight line from the start point into the segment. It sets a linear velocity that also closes
 * the position gap, and an angular velocity toward a frame built from averaged hit samples. Both
 * paths end by switching the skier to FINISHANIMATION and zeroing the board's velocity and four
 * body vectors.
 */
namespace Physics
{
	#region using

	using J;
	using Controls;
	using AchievementsAndAds;
	using RuntimeFlags;
	using System.Collections.Generic;
	using UnityEngine;

	#endregion

	public class FinishAutopilot
	{
		public Transform finishTarget;
		public List<DuelContext> routeSegments;

		// Animations
		public MuscleTestScript muscleScript;
		public bool matchSteering;
		/// <summary>
		/// Countdown in seconds before the skier is placed at finishTarget; once it is zero or
		/// below, Update returns at once.
		/// </summary>
		double _timeForFallTillProjectileStart = 1;
		private BoardPhysics _board;

		public FinishAutopilot(IClock wayPoints, SkierPhysic physic, BoardPhysics board)
		{
			_wayPoints = wayPoints;
			_physic = physic;
			_board = board;
		}

		public void Reset()
		{
			// Re-arms Update: the next call runs Start again and the countdown restarts from one
			// second.
			_timeForFallTillProjectileStart = 1;
			_isStarted = false;
			_isRevert = false;
		}

		public void Update(double deltaTime)
		{
			if (_timeForFallTillProjectileStart <= 0)
			{
				return;
			}
			// Start runs on the first Update after construction or Reset, so the segment is chosen
			// before any fall step.
			if (_isStarted == false)
			{
				_isStarted = true;
				Start();
			}
			if (_projectile != null)
			{
				// Once the fall has reached its end, _isRevert stays true and later calls do
				// nothing on this path.
				if (_isRevert == false)
				{
					UpdateFall(deltaTime);
				}
			}
			else if (finishTarget != null)
			{
				// Reached only when no segment was found; e.g. at 60 calls a second, about 60
				// calls pass before the skier is placed.
				_timeForFallTillProjectileStart -= deltaTime;
				if (_timeForFallTillProjectileStart <= 0)
				{
					((Skier) _physic).A(Skier.SkierStatus.FINISHANIMATION);
					_physic.Advance();
					_physic.PlaceAt(new DoubleVector3(finishTarget.position), new Orientation(finishTarget.rotation), true);
					_physic.qv.useDigitalSteer = matchSteering;
					// Suspending the board and zeroing its velocity and body vectors keeps the
					// skier holding the placed pose.
					_board.IsSuspended = true;
					_board.SetVelocity(DoubleVector3.aOu);
					_board.GetBody().Qy = DoubleVector3.aOu;
					_board.GetBody().Qt = DoubleVector3.aOu;
					_board.GetBody().QU = DoubleVector3.aOu;
					_board.GetBody().Qx = DoubleVector3.aOu;
				}
			}
		}

		private bool _isStarted;
		private DoubleVector3 _startPos;
		private DoubleVector3 _dist;
		private DoubleVector3 _startVel;
		private DuelContext _projectile;
		private double _timer;
		private bool _isRevert;
		private IClock _wayPoints;
		private SkierPhysic _physic;

		#region Projectile Math

		void UpdateFall(double deltaTime)
		{
			double deforma = 1.0;

			// _timer is zero only on the first fall step, so these start values are taken once.
			if (_timer == 0)
			{
				_board.IsSuspended = true;

				_startVel = _board.GetVelocity();
				_startVel.A(1, 0);

				// vel at start
				_startSpeed = _startVel.C();
				_startPos = _physic.GetHeading();
				_dist = _physic.GetPosition();

				// With a negative anchor alignment the path runs backwards: _reversed flips the
				// direction later, and _dist has its aOP component cleared before it is negated.
				if (_board.GetAnchorAlignment() < 0)
				{
					_reversed = true;
					_dist.aOP = 0;
					_dist *= -1;
				}
				// projectile length
				double h = _projectile.C();
				// With deforma 1 this is 3h / (2 * start speed); e.g. h 30 and speed 10 give a
				// fall time of 4.5 seconds.
				_FallEndPosTime = (deforma + 2) * h / ((deforma + 1) * _startSpeed);

				// Used both as the per-second change of the speed term in tp and in the
				// travelled-distance formula at c4 and distAtEndOfCurve.
				_distCorrAsFuncTime = -((deforma + 1) * _startSpeed) / Pipes.MathUtil.f(_FallEndPosTime, deforma + 1);
			}
			_timer += deltaTime;

			double time = _timer;
			// Clamping to the end time keeps position and direction at the segment's end once the
			// fall is over.
			if (time > _FallEndPosTime)
			{
				time = _FallEndPosTime;
			}

			DoubleVector3 kd = getProgByTime(time);

			DoubleVector3 progD;
			// In the last fifth of the fall the direction comes from the segment at the travelled
			// distance; before that it is a finite difference over 0.1 s of the blended path. E.g.
			// an end time of 4.5 s switches after 3.6 s.
			if ((time + 0.2 * _FallEndPosTime) > _FallEndPosTime)
			{
				double distAtEndOfCurve = time * _startSpeed + _distCorrAsFuncTime * Pipes.MathUtil.f(time, deforma + 2) / ((deforma + 1) * (deforma + 2));
				double projPosX = _projectile.b(distAtEndOfCurve);

				_projectile.A(out progD, projPosX);
				progD.A(1, 0);
				progD.B();
			}
			else
			{
				double shortH = 0.1;
				DoubleVector3 point2 = getProgByTime(time + shortH);

				progD = point2 - kd;

				progD.A(1, 0);
				progD.B();
			}

			// reverse
			if (_reversed)
			{
				progD *= -1;
			}

			// The speed term times the unit direction gives the target velocity along the path.
			DoubleVector3 tp = (_startSpeed + _distCorrAsFuncTime * time) * progD;

			RaycastHit2 hit;
			DoubleVector3 _raylength = kd;
			_raylength.aOP = 5000;

			DoubleVector3 _raylength2 = _raylength;
			_raylength2.aOP = -_raylength2.aOP;
			double _groundOffset = 0.12;
			// The cast runs between copies of kd whose aOP component is 5000 and -5000.
			bool hasHit = _wayPoints.A(out hit, _raylength, _raylength2, true);
			if (hasHit)
			{
				kd.A(1, hit.Bcr.aOP + _groundOffset);

				// The first hit fills all ten slots, so the average starts from that sample
				// instead of mixing in empty entries; later hits overwrite one slot each in turn,
				// wrapping at ten.
				if (_distList == null)
				{
					_distList = new DoubleVector3[10];
					for (int i = 0; i < _distList.Length; i++)
					{
						_distList[i] = hit.Bcq;
					}
				}
				else
				{
					_distList[idx] = hit.Bcq;
				}
				idx++;
				if (idx >= _distList.Length)
				{
					idx = 0;
				}
			}

			// Holds a null _distList when no ground hit has happened yet: the ground then counts as level.
			DoubleVector3 sum = (_distList == null) ? DoubleVector3.AxisY : DoubleVector3.aOu;
			if (_distList != null)
			{
				foreach (DoubleVector3 d in _distList)
				{
					sum += d;
				}
			}
			sum.B();

			// This is the velocity that would close the gap between the target point and the
			// GetHeading value in one step, and it is added on top of the path velocity.
			DoubleVector3 correction = (kd - _physic.GetHeading()) / deltaTime;
			tp += correction;
			_board.GetBody().C(tp * _board.GetBody().Qw);

			DoubleVector3 normal = sum;
			DoubleVector3 heading = progD;
			heading.B();

			DoubleVector3 side = normal.A(heading);
			heading = side.A(normal);

			side.B();
			heading.B();

			Matrix3 target = new Matrix3(side, normal, heading, true);
			Matrix3 delta = target * _board.GetBody().QY.d();
			DoubleVector3 axis;
			double angle;
			delta.A(out axis, out angle);

			// Dividing the angle by deltaTime gives the rate that reaches the target orientation
			// in one step.
			axis = axis * angle / deltaTime;

			DoubleVector3 angularVelocity = _board.GetBody().QZ.b() * axis;

			_board.GetBody().Qx = angularVelocity;
			double threshold = 0;
			// With threshold 0 this fires on the first step whose clamped time equals the end
			// time.
			if (time >= (_FallEndPosTime - threshold) && _isRevert == false)
			{
				_isRevert = true;
				((Skier) _physic).A(Skier.SkierStatus.FINISHANIMATION);
				_physic.Advance();
				_physic.qv.useDigitalSteer = matchSteering;

				_board.IsSuspended = true;
				_board.SetVelocity(DoubleVector3.aOu);
				_board.GetBody().Qy = DoubleVector3.aOu;
				_board.GetBody().Qt = DoubleVector3.aOu;
				_board.GetBody().QU = DoubleVector3.aOu;
				_board.GetBody().Qx = DoubleVector3.aOu;
			}

		}

		DoubleVector3 getProgByTime(double consWay)
		{
			double deforma = 1.0;
			// Avoid going too far for some odd reason
			if (consWay > _FallEndPosTime)
			{
				consWay = _FallEndPosTime;
			}

			// Distance travelled at time consWay, using the same formula as distAtEndOfCurve in
			// UpdateFall.
			double c4 = consWay * _startSpeed + _distCorrAsFuncTime * Pipes.MathUtil.f(consWay, deforma + 2) / ((deforma + 1) * (deforma + 2));

			// The blend factor rises linearly to 1 at half the fall time; e.g. an end time of 4 s
			// and t of 1 s give 0.5, an even mix of the straight start line and the segment point.
			double val = 2 * consWay / _FallEndPosTime;
			if (val > 1)
			{
				val = 1.0;
			}

			double q4 = 1 - val;
			//Target of fall
			DoubleVector3 _target2 = _projectile.a(c4);

			DoubleVector3 d8 = val*_target2 + q4*(_startPos + _dist*c4);
			return d8;
		}

		/// <summary>
		/// On a tie the earlier segment wins; a null or empty list gives null.
		/// </summary>
		private DuelContext CalcClosestTrajectory(DoubleVector3 a)
		{
			if (routeSegments == null)
			{
				return null;
			}
			DuelContext fy = null;
			double dmin = double.MaxValue;
			for (int i = 0; i < routeSegments.Count; i++)
			{
				DuelContext fmTry = routeSegments[i];
				DoubleVector3 pos = fmTry.a(0);
				double dist = (pos - a).b();
				if (dist < dmin)
				{
					dmin = dist;
					fy = fmTry;
				}
			}

			return fy;
		}

		void Start()
		{
			_projectile = CalcClosestTrajectory(_physic.GetHeading());

			if (muscleScript != null)
			{
				muscleScript.ForceAnimation = true;
			}
		}

		#region Helpers

		private double _startSpeed;
		private DoubleVector3[] _distList;
		private int idx;
		private double _distCorrAsFuncTime;
		private double _FallEndPosTime;
		private bool _reversed;

		#endregion

		#endregion
	}
}
