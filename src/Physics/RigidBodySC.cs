/*
 * Holds the state of a simulated rigid body and advances it. Forces and torques accumulate through
 * the Add and Set methods, IntegrateForces turns them into linear and angular momentum, and
 * IntegratePosition moves Position, rotates Orientation and refreshes the cached inverse matrices.
 * No velocity field is kept here; velocity is computed from momentum. SkiProfile holds three-slot
 * tuning arrays, and SkiProfileTable fills five profiles from ski settings, picks one per weather
 * and blends neighbouring profiles for values between 0 and 1.
 */
using UnityEngine;

using AchievementsAndAds;
using Controls;
using Ghosts;
using Magic.Game.Common.User;
using Pipes;

using Logger = Client.Logger;

namespace Physics {
  public partial class RigidBody {
    public double Time;

    public bool IsActive;

    public DoubleVector3 Force;

    public DoubleVector3 Momentum;

    public Matrix3 Inertia;

    /// <summary>
    /// Cached inverse of Inertia, recomputed by the constructor and SetOrientation whenever Inertia
    /// changes.
    /// </summary>
    public Matrix3 InverseInertia;

    public double InverseMass;

    public Matrix3 InverseRotation;

    public double Mass;

    public DoubleVector3 Position;

    public DoubleVector3 AngularMomentum;

    public Matrix3 Orientation;

    public DoubleVector3 Torque;

    /// <summary>
    /// Equals Orientation times InverseInertia times InverseRotation. It must be recomputed after
    /// Orientation or Inertia changes, which the constructor, SetOrientation and IntegratePosition
    /// do; CopyFrom copies it instead of recomputing it.
    /// </summary>
    public Matrix3 WorldInverseInertia;

    /// <summary>
    /// The first matrix argument is stored as Inertia and the last as Orientation, and every
    /// inverse field is derived from them here. A zero mass makes InverseMass infinite under double
    /// division.
    /// </summary>
    public RigidBody(Matrix3 localToWorld, double mass, DoubleVector3 position, Matrix3 inertiaTensor) {
      Inertia = localToWorld;
      Mass = mass;
      Orientation = inertiaTensor;
      this.Position = position;
      Logger.A(LogCat.PHYSICS, "RigidBodySC position = " + position);
      InverseMass = 1d / Mass;
      InverseRotation = Orientation.d();
      InverseInertia = Inertia.b();
      WorldInverseInertia = Orientation * InverseInertia * InverseRotation;
    }

    public RigidBody(RigidBody rigidBody) {
      CopyFrom(rigidBody);
    }

    /// <summary>
    /// Adds to the running Force total. The 2000000 check on Force.C() only logs and never limits
    /// the force.
    /// </summary>
    public void AddForce(DoubleVector3 force) {
      Force += force;
      double num = Force.C();
      if (num > 2000000.0) {
        Logger.A("HUGE FORCE");
      }
    }

    /// <summary>
    /// Unlike AddForce, also accumulates DoubleVector3.A(point, force) into Torque, and it skips
    /// the size check.
    /// </summary>
    public void AddForceAt(DoubleVector3 point, DoubleVector3 force) {
      Torque += DoubleVector3.A(point, force);
      Force += force;
    }

    /// <summary>
    /// Impulses change Momentum immediately instead of waiting for IntegrateForces.
    /// </summary>
    public void AddImpulse(DoubleVector3 impulse) {
      Momentum += impulse;
    }

    public void AddImpulseAt(DoubleVector3 point, DoubleVector3 impulse) {
      AngularMomentum += DoubleVector3.A(point, impulse);
      Momentum += impulse;
    }

    /// <summary>
    /// Adds InverseMass to a term built from WorldInverseInertia at the given point and normal, so
    /// the result changes with the current orientation through that matrix.
    /// </summary>
    public double ComputeDamping(DoubleVector3 point, DoubleVector3 normal) {
      return DoubleVector3.a(normal,
                  DoubleVector3.A(point * -1.0, WorldInverseInertia * DoubleVector3.A(point, normal))) +
             InverseMass;
    }

    /// <summary>
    /// Derived on every call. SetVelocity stores velocity times Mass as Momentum, so a set followed
    /// by a get returns the same vector.
    /// </summary>
    public DoubleVector3 GetVelocity() {
      return Momentum * InverseMass;
    }

    /// <summary>
    /// Adds the angular part, WorldInverseInertia times AngularMomentum combined with point by
    /// DoubleVector3.A, to the linear velocity.
    /// </summary>
    public DoubleVector3 GetPointVelocity(DoubleVector3 point) {
      return DoubleVector3.A(WorldInverseInertia * AngularMomentum, point) + Momentum * InverseMass;
    }

    /// <summary>
    /// Force and Torque stay accumulated across IntegrateForces calls until this runs.
    /// </summary>
    public void ClearForces() {
      Force = DoubleVector3.aOu;
      Torque = DoubleVector3.aOu;
    }

    public void SetForce(DoubleVector3 force) {
      Force = force;
      double num = Force.C();
      if (num > 2000000.0) {
        Logger.A("HUGE FORCE");
      }
    }

    public void SetMomentum(DoubleVector3 momentum) {
      Momentum = momentum;
    }

    /// <summary>
    /// Replaces Inertia and recomputes InverseInertia and WorldInverseInertia; Orientation and
    /// InverseRotation are left unchanged.
    /// </summary>
    public void SetOrientation(Matrix3 localToWorld) {
      Inertia = localToWorld;
      InverseInertia = Inertia.b();
      WorldInverseInertia = Orientation * InverseInertia * InverseRotation;
    }

    public void SetVelocity(DoubleVector3 velocity) {
      Momentum = velocity * Mass;
    }

    /// <summary>
    /// Copies every field declared here, including the cached inverses, so the copy is consistent
    /// only if the source's caches were.
    /// </summary>
    public void CopyFrom(RigidBody source) {
      Inertia = source.Inertia;
      Mass = source.Mass;
      Orientation = source.Orientation;
      Position = source.Position;
      InverseMass = source.InverseMass;
      InverseRotation = source.InverseRotation;
      InverseInertia = source.InverseInertia;
      WorldInverseInertia = source.WorldInverseInertia;
      Time = source.Time;
      Force = source.Force;
      Momentum = source.Momentum;
      AngularMomentum = source.AngularMomentum;
      Torque = source.Torque;
      IsActive = source.IsActive;
    }

    /// <summary>
    /// t scales Force into Momentum and Torque into AngularMomentum; neither accumulator is cleared
    /// here.
    /// </summary>
    public void IntegrateForces(double t) {
      AddImpulse(Force * t);
      AngularMomentum += Torque * t;
    }

    /// <summary>
    /// Moves Position by velocity times dt, then turns the angular velocity into a rotation of
    /// Orientation.
    /// </summary>
    public void IntegratePosition(double dt) {
      DoubleVector3 previous = Position;
      Position += Momentum * InverseMass * dt;
      DoubleVector3 delta = previous - Position;
      // Only logs when delta.C() exceeds 100; the step is kept.
      if (delta.C() > 100.0) {
        Logger.B("HUGE BODY TRANSLATION DELTA - SIM ERROR");
      }

      // angular.b() times dt squared is compared with 9.8696044005251712. Above that value the
      // angular momentum is dropped and Orientation is not rotated this step; when the product is
      // zero, no rotation is built.
      DoubleVector3 angular = WorldInverseInertia * AngularMomentum;
      double sqrt = angular.b() * dt * dt;
      if (sqrt > 9.8696044005251712) {
        AngularMomentum = DoubleVector3.aOu;
      } else if (sqrt > 0.0) {
        double v = angular.B() * dt;
        Matrix3 rotation = Matrix3.A(angular, v);
        Orientation = rotation * Orientation;

        // Orientation.D() is called only when Orientation.A() is more than 0.03 away from 1.
        if (MathUtil.e(Orientation.A() - 1.0) > 0.03) {
          Orientation.D();
        }
      }

      // These caches are refreshed after every step, including steps where Orientation did not
      // change.
      InverseRotation = Orientation.d();
      WorldInverseInertia = Orientation * InverseInertia * InverseRotation;
      DoubleVector3 position = Position;
      double num = position.C();
      // Only logs; the position is not clamped.
      if (num >= 2000000.0) {
        Logger.B("HUGE BODY TRANSLATION - SIM ERROR");
      }
    }

  }

  /// <summary>
  /// Each array holds three values indexed the same way in every profile. BuildProfile and Blend
  /// overwrite the defaults.
  /// </summary>
  public class SkiProfile {
    public double[] NoSlipAccel = {
        0.4,
        1.0,
        3.0
    };

    public double[] SideFriction = {
        100.0,
        10.0,
        1.0
    };

    public double[] Agility = {
        30.0,
        100.0,
        150.0
    };

    public double ForwardFriction = 0.01;

    /// <summary>
    /// Overwrites this profile with w parts of first and 1 - w parts of second, so w = 1 copies
    /// first. Example: w = 0.25, first.Agility[0] = 30 and second.Agility[0] = 150 give 7.5 + 112.5
    /// = 120.
    /// </summary>
    public void Blend(SkiProfile first, SkiProfile second, double w) {
      for (int i = 0; i < 3; i++) {
        Agility[i] = w * first.Agility[i] + (1.0 - w) * second.Agility[i];
        SideFriction[i] = w * first.SideFriction[i] + (1.0 - w) * second.SideFriction[i];
        NoSlipAccel[i] = w * first.NoSlipAccel[i] + (1.0 - w) * second.NoSlipAccel[i];
      }

      ForwardFriction = w * first.ForwardFriction + (1.0 - w) * second.ForwardFriction;
    }
  }

  public class SkiProfileTable {
    /// <summary>
    /// All five entries are null until SetSkiSettings runs; before that, GetProfile returns null
    /// and SampleProfile throws inside Blend.
    /// </summary>
    private SkiProfile[] profiles = new SkiProfile[5];

    /// <summary>
    /// SUN and any weather not listed use profiles[2], SNOW uses profiles[3] and ICE uses
    /// profiles[1]; profiles[0] and profiles[4] are reached only through SampleProfile.
    /// </summary>
    public SkiProfile GetProfile(Weather weather) {
      switch (weather) {
        case Weather.SUN: return profiles[2];
        case Weather.SNOW: return profiles[3];
        case Weather.ICE: return profiles[1];
        default: return profiles[2];
      }
    }

    /// <summary>
    /// value times 255 is truncated to an int and falls into one of four bands of 64 steps. Each
    /// band blends two neighbouring profiles, with the weight on the higher one rising across the
    /// band. Example: 0.5 gives 127, in the band from 64 to 127, with weight 63 / 64, so nearly all
    /// of profiles[2]. The last band divides by 63, so 1.0 gives 255 and exactly profiles[4].
    /// Values outside 0 to 1 are not clamped and push the weight outside 0 to 1.
    /// </summary>
    public SkiProfile SampleProfile(double value) {
      int num = (int)(value * 255.0);
      SkiProfile profile = new SkiProfile();
      if (num < 64) {
        profile.Blend(profiles[1], profiles[0], num / 64.0);
      }
      else if (num < 128) {
        profile.Blend(profiles[2], profiles[1], (num - 64) / 64.0);
      }
      else if (num < 192) {
        profile.Blend(profiles[3], profiles[2], (num - 128) / 64.0);
      }
      else {
        profile.Blend(profiles[4], profiles[3], (num - 192) / 63.0);
      }

      return profile;
    }

    /// <summary>
    /// Divides Trick, Speed and Jump by 100 to get the three weights passed to BuildProfile;
    /// without match_symmetric, the Speed weight is doubled. scale divides the last twelve values
    /// of profiles 0 to 2 only, while profiles 3 and 4 divide by 1 and ignore it.
    /// </summary>
    public void SetSkiSettings(SkiSettings settings, bool match_symmetric, double scale = 1.0) {
      Logger.Debug(LogCat.PHYSICS, "SetSkiSettings, speed = " + settings.Trick +
                                  ", carve = " + settings.Speed + ", grip = " + settings.Jump);
      double E = scale;
      double num = settings.Trick / 100.0;
      double num2 = settings.Speed / 100.0;
      double num4 = settings.Jump / 100.0;
      if (!match_symmetric) {
        num = settings.Trick / 100.0;
        num2 = settings.Speed / 100.0 * 2.0;
        num4 = settings.Jump / 100.0;
      }

      // After the three weights, each call passes the glide threshold, the forward friction range
      // and base, the carve threshold, six agility ends, the grip threshold, six side-friction
      // ends and six no-slip ends, in BuildProfile's parameter order.
      profiles[0] = BuildProfile(num, num2, num4, 0.65, 0.013,
                0.0, 1.1,
                28.0, 160.0, 37.0, 220.0, 150.0, 230.0,
                0.7,
                0.15 / E, 1.5 / E, 0.25 / E, 2.1 / E, 0.05 / E, 2.1 / E, 0.05 / E,
                0.3 / E, 0.0 / E, 0.6 / E, 0.0 / E, 0.75 / E);
      profiles[1] = BuildProfile(num, num2, num4, 0.65, 0.013,
                0.0, 1.1,
                28.0, 160.0, 37.0, 220.0, 150.0, 230.0,
                0.7,
                0.3 / E, 3.0 / E, 0.5 / E, 4.2 / E, 0.1 / E, 4.2 / E, 0.1 / E,
                0.6 / E, 0.0 / E, 1.8 / E, 0.0 / E, 1.5 / E);
      profiles[2] = BuildProfile(num, num2, num4, 0.5, 0.015,
                0.0, 1.1,
                28.0, 160.0, 37.0, 220.0, 150.0, 230.0,
                0.5,
                1.0 / E, 4.0 / E, 3.1 / E, 6.2 / E, 1.5 / E, 5.0 / E, 0.2 / E,
                0.6 / E, 0.2 / E, 1.8 / E, 0.2 / E, 1.5 / E);
      profiles[3] = BuildProfile(num, num2, num4, 1.0, 0.03,
                0.002, 0.8,
                28.0, 180.0, 37.0, 240.0, 150.0, 280.0,
                0.4,
                0.6 / 1, 4.0 / 1, 2.1 / 1, 6.2 / 1, 1.5 / 1, 5.0 / 1, 0.3 / 1,
                0.6 / 1, 0.0 / 1, 1.8 / 1, 0.0 / 1, 1.5 / 1);
      profiles[4] = BuildProfile(num, num2, num4, 1.0, 0.03,
                0.015, 0.8,
                28.0, 180.0, 37.0, 240.0, 150.0, 280.0,
                0.4,
                0.6 / 1, 4.0 / 1, 2.1 / 1, 6.2 / 1, 1.5 / 1, 5.0 / 1, 0.3 / 1,
                0.6 / 1, 0.0 / 1, 1.8 / 1, 0.0 / 1, 1.5 / 1);
    }

    /// <summary>
    /// Each weight first goes through MathUtil.f with its threshold and then interpolates between a
    /// pair of ends, giving the first end at 0 and the second at 1. Forward friction instead runs
    /// from base plus range at 0 down to base at 1. Example: profiles[2] has range 0.015 and base
    /// 0.0, so its ForwardFriction runs from 0.015 down to 0.0. If MathUtil.f returns 0.5 for
    /// curve, Agility[0] is 0.5 × 28 + 0.5 × 160 = 94.
    /// </summary>
    private SkiProfile BuildProfile(double speed, double curve, double handling, double glideThreshold,
                                double forwardFrictionRange, double forwardFrictionBase,
                                double carveThreshold, double agi00, double agi01, double agi10, double agi11, double agi20, double agi21,
                                double gripThreshold,
                                double sideFric0_00, double sideFric0_01, double sideFric1_00, double sideFric1_01, double sideFric2_00, double sideFric2_01,
                                double nsa0_00, double nsa0_01, double nsa1_00, double nsa1_01, double nsa2_00, double nsa2_01) {
      SkiProfile profile = new SkiProfile();
      speed = MathUtil.f(speed, glideThreshold);
      profile.ForwardFriction = ((1.0 - speed) * forwardFrictionRange + forwardFrictionBase);
      curve = MathUtil.f(curve, carveThreshold);
      profile.Agility[0] = ((1.0 - curve) * agi00 + curve * agi01);
      profile.Agility[1] = ((1.0 - curve) * agi10 + curve * agi11);
      profile.Agility[2] = ((1.0 - curve) * agi20 + curve * agi21);
      handling = MathUtil.f(handling, gripThreshold);
      profile.SideFriction[0] = ((1.0 - handling) * sideFric0_00 + handling * sideFric0_01);
      profile.SideFriction[1] = ((1.0 - handling) * sideFric1_00 + handling * sideFric1_01);
      profile.SideFriction[2] = ((1.0 - handling) * sideFric2_00 + handling * sideFric2_01);
      profile.NoSlipAccel[0] = ((1.0 - handling) * nsa0_00 + handling * nsa0_01);
      profile.NoSlipAccel[1] = ((1.0 - handling) * nsa1_00 + handling * nsa1_01);
      profile.NoSlipAccel[2] = ((1.0 - handling) * nsa2_00 + handling * nsa2_01);
      Logger.Debug(LogCat.PHYSICS, string.Concat(new object[] {
          "glideWeight = ",
          speed,
          ", forwardfriction = ",
          profile.ForwardFriction,
          ", agileWeight = ",
          curve,
          ", Agility0 = ",
          profile.Agility[0],
          ", Agility1 = ",
          profile.Agility[1],
          ", Agility2 = ",
          profile.Agility[2],
          ", gripWeitht = ",
          handling,
          ", SideFriction0 = ",
          profile.SideFriction[0],
          ", SideFriction1 = ",
          profile.SideFriction[1],
          ", SideFriction3 = ",
          profile.SideFriction[2],
          ", NoSlipAccel0 = ",
          profile.NoSlipAccel[0],
          ", NoSlipAccel1 = ",
          profile.NoSlipAccel[1],
          ", NoSlipAccel2 = ",
          profile.NoSlipAccel[2]
      }));
      return profile;
    }
  }
}
