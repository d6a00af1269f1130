/*
 * Holds one vehicle's per-step readings, filled by VehicleBase.SnapshotState and
 * VehicleController's override. EnsureSnapshot sizes SurfaceIds and WheelGrounded to one entry per
 * contact.
 */
using System.Collections.Generic;
using AchievementsAndAds;

namespace Testing {
    public class VehicleSnapshot {
        public float SteeringTorque;
        public float ForwardPower;
        public int GearNumber;
        public float ThrottleOutput;
        public float MaxRpm;
        public float RedlineRpm;
        public float ContactForce;
        public float BrakeTorque;
        public bool IsGrounded;
        public float TotalWheelLoad;
        public float SteerLimit;
        public DoubleVector3 Velocity;
        public List<int> SurfaceIds = new List<int>();
        public List<bool> WheelGrounded = new List<bool>();
    }
}
