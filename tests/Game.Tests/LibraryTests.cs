using System;
using System.Linq;
using AchievementsAndAds;
using Caching;
using CollisionEvents;
using J;
using Signals;
using Testing;
using Xunit;

namespace Game.Tests
{
	// The libraries nothing in the game calls, through their own public calls.
	public class LibraryTests
	{
		private static VehicleController CarOnGround()
		{
			FixedClock world = new FixedClock(0.01);
			TrackCollider ground = world.CreateCollider(world.CreateShape(new DoubleVector3(400, 1, 400)), true, true);
			ground.SetPose(new DoubleVector3(0, -0.5, 0), Orientation.Identity);
			world.Add(ground);
			VehicleController car = new VehicleController(world);
			car.Config = new VehicleConfig { BodySize = new DoubleVector3(2, 1, 4) };
			Assert.True(car.Position());
			car.PlaceOnGround(DoubleVector3.Zero, DoubleMatrix3.Identity, new DoubleVector3(0, -0.5, 0));
			return car;
		}

		[Fact]
		public void VehicleOnTheGroundLoadsItsTyresAndAcceleratesUnderThrottle()
		{
			VehicleController car = CarOnGround();
			car.ForwardInput = 1f;
			// The snapshot records from the step after it is first asked for.
			car.Snapshot2();
			for (int i = 0; i < 200; i++)
			{
				car.Update(0.01f);
			}
			Assert.True(car.Contacts[0].HasContact);
			Assert.True(car.Contacts[0].NormalLoad > 0f);
			Assert.True(car.Snapshot2().GearNumber >= 2);
			Assert.True(car.ForwardSpeed() > 10f);
		}

		[Fact]
		public void BrushTyreOpposesSideSlipAndSlidesPastTheThreshold()
		{
			VehicleController car = CarOnGround();
			car.Update(0.01f);
			BrushTyreModel tyre = (BrushTyreModel)car.Contacts[0];
			tyre.HasContact = true;
			tyre.NormalLoad = 4000f;
			tyre.ContactPosition = car.Body().b();
			tyre.Wheel = new RaycastHit2 { Bcq = new DoubleVector3(0, 1, 0), Bcr = car.Body().b() };
			car.Body().B(DoubleVector3.Zero);
			// 10 m/s forward, 2 m/s sideways; the wheel rolls with the ground, so only the slip angle acts.
			car.Body().c(new DoubleVector3(2, 0, 10));
			tyre.WheelAngularVelocity = 10f / tyre.GetWheelRadius();
			DoubleVector3 point;
			DoubleVector3 force;
			Assert.True(tyre.ComputeForces(0.01f, out point, out force));

			Assert.Equal(0.2f, tyre.TanSlipAngle, 3);
			// mu = 1.2 e^(-0.0001 * 4000); 1.1 * sin(1.5 atan(0.6667 * 80000 * 0.2 / (mu * 4000))) * mu * 4000 against the slip.
			double mu = 1.2 * Math.Exp(-0.4);
			double expected = 1.1 * Math.Sin(1.5 * Math.Atan(0.6667 * 80000 * 0.2 / (mu * 4000))) * mu * 4000;
			Assert.Equal(-expected, force.X, 0);
			Assert.True(tyre.IsSliding());
			Assert.Equal(1.0 - 0.5 / (80000 * 0.2 / (mu * 4000)), tyre.GetContactDepth(), 2);

			tyre.HasContact = false;
			Assert.False(tyre.ComputeForces(0.01f, out point, out force));
			Assert.Equal(0f, tyre.SlipAngle);
		}

		[Fact]
		public void CompositeRuleRegistersItsPartsWithTheEngineAndRemovesThem()
		{
			Band band = new Band();
			Assert.Equal(0.3, band.GetLower());
			Assert.Equal(0.6, band.GetUpper());

			Signals.Engine engine = new Signals.Engine();
			Instrument first = new Instrument(new Ball(1)) { Position = new Series(0, 0, 0) };
			Instrument second = new Instrument(new Ball(1)) { Position = new Series(3, 4, 0) };
			CompositeRule withLegs = new CompositeRule(engine, first, second, 2.0, 8.0);
			withLegs.Apply();
			Assert.Equal(4, engine.GetItems().Count);
			Assert.Equal(LegRule.LegMode.Lower, withLegs.GetFirst().Mode);
			Assert.Equal(2.0, withLegs.GetFirst().Level);
			Assert.Equal(8.0, withLegs.GetContext().Level);
			CompositeRule plain = new CompositeRule(engine, first, second);
			plain.Apply();
			Assert.Equal(6, engine.GetItems().Count);
			Assert.Null(plain.GetFirst());
			withLegs.Revert();
			Assert.Equal(new IRuleItem[] { plain.GetPairLink(), plain.GetSpread() }, engine.GetItems());
			// A leg built without a level keeps the anchors' distance.
			Assert.Equal(5.0, new LegRule(first, second, first.History, second.History).Level);
		}

		// A sphere, through its support mapping.
		private sealed class Ball : JInjectivVertices
		{
			private readonly double radius;

			public Ball(double radius)
			{
				this.radius = radius;
			}

			public override void SupportMapping(ref Series direction, out Series result)
			{
				Series d = direction;
				d.Normalize();
				result = d * radius;
			}
		}

		[Fact]
		public void BruteForceSystemReportsOverlappingPairsOnlyAndSkipsSleepers()
		{
			BruteForceCollisionSystem system = new BruteForceCollisionSystem();
			Instrument a = new Instrument(new Ball(1)) { Position = new Series(0, 0, 0) };
			Instrument b = new Instrument(new Ball(1)) { Position = new Series(1.5, 0, 0) };
			Instrument far = new Instrument(new Ball(1)) { Position = new Series(10, 0, 0) };
			Instrument asleep = new Instrument(new Ball(1)) { Position = new Series(15, -0.5, 0), IsAwake = false };
			Instrument ground = new Instrument(new JPlaneFaceVertices(
				new[] { new Series(-20, -0.8, -20), new Series(-20, -0.8, 40), new Series(40, -0.8, -20) },
				new[] { 0, 1, 2 })) { Position = Series.Zero, IsStatic = true };
			foreach (Instrument body in new[] { a, b, far, asleep, ground })
			{
				system.AddBody(body);
			}
			Assert.Throws<ArgumentException>(() => system.AddBody(a));
			var contacts = new System.Collections.Concurrent.ConcurrentBag<(Instrument, Instrument, Series, double)>();
			system.AddResolvedHandler((first, second, p1, p2, normal, depth) => contacts.Add((first, second, normal, depth)));

			system.DetectCollisions(false);
			// a-b overlap by 0.5; a, b and far each sink 0.2 into the ground; the sleeping body lies in the static ground, and that pair is skipped.
			Assert.Equal(4, contacts.Count);
			var ab = Assert.Single(contacts, c => c.Item1 != ground && c.Item2 != ground);
			Assert.Equal(0.5, ab.Item4, 3);
			Assert.Equal(1.0, Math.Abs(ab.Item3.X), 3);
			// Against the mesh the face normal is reported, the mesh body first.
			Assert.All(contacts.Where(c => c.Item1 == ground), c => Assert.Equal(1.0, Math.Abs(c.Item3.Y), 3));

			contacts.Clear();
			system.AddCollidedHandler((first, second) => first != ground && second != ground);
			system.DetectCollisions(true);
			Assert.Single(contacts);

			Instrument hit;
			Series hitNormal;
			double fraction;
			Assert.True(system.TryCastRay(new Series(-5, 0, 0), new Series(10, 0, 0), null, out hit, out hitNormal, out fraction, true));
			Assert.Same(a, hit);
			Assert.Equal(0.4, fraction, 3);
		}

		// Keys on a line up to t=4, then a turn: the simplified curve keeps the run's last key, so the
		// kept keys give every original key within the tolerance.
		[Fact]
		public void KeyframeCurveSimplifyKeepsTheLastKeyOfAStraightRun()
		{
			double[] ys = { 0, 2, 4, 6, 8, 3, 0 };
			App.Ui.KeyframeCurve curve = new App.Ui.KeyframeCurve();
			App.Ui.KeyframeCurve kept = new App.Ui.KeyframeCurve();
			for (int t = 0; t < ys.Length; t++)
			{
				curve.AddKey(t, new DoubleVector3(0, ys[t], 0));
			}
			curve.Simplify(0.1f);
			for (int t = 0; t < ys.Length; t++)
			{
				if (!curve.Keys2[t].mSkip)
				{
					kept.AddKey(t, curve.GetValue(t));
				}
			}
			Assert.Equal(new[] { 0, 4, 5, 6 }, kept.Keys2.Select(k => k.mTimestamp));
			Assert.All(Enumerable.Range(0, ys.Length), t => Assert.Equal(ys[t], kept.Evaluate(t).Y, 1));
		}
	}
}
