/*
 * Switches between two Unity time settings. Prepare saves the current timeScale and sets it to the
 * marker value 99, sets the fixed timestep and maximum frame time, and records when this happened.
 * Stop and ResumeUnityPhysics restore the saved timeScale only while the marker is set, and Resume
 * also sets NeedsInit. The next Init then returns the time elapsed since Prepare.
 */
using UnityEngine;

namespace Physics
{
    internal class PhysxTimeController
    {
        private const float MAX_SLOW_FACTOR = 99f;
        public bool NeedsInit;
        public bool IsRunning;
        private float mFixedTimestep;
        private float mMaxFrameTime;
        private float mPhysicsDoneTime;
        private float mPreviousTimeScaleFactor = 1f;

        public PhysxTimeController(float fixedTimestep, float maxFrameTime)
        {
            mFixedTimestep = fixedTimestep;
            mMaxFrameTime = maxFrameTime;
            NeedsInit = true;
            // The constructor runs Init, so the controller starts running and NeedsInit is false
            // afterwards.
            Init();
        }

        public float Init()
        {
            if (!NeedsInit) return 0f;

            NeedsInit = false;
            IsRunning = true;
            Client.Logger.LogVerbose(LogCat.PHYSICS, "PhysxDoInit");
            // Before any Prepare, mPhysicsDoneTime is 0, so the value returned is the current time
            // itself.
            return Client.Logger.GetTime() - mPhysicsDoneTime;
        }

        public void Prepare()
        {
            Client.Logger.LogVerbose(LogCat.PHYSICS, "PhysxPrepare");
            // Returns early if already prepared, so the saved timeScale is not overwritten with
            // the marker.
            if (Time.timeScale == MAX_SLOW_FACTOR) return;

            Time.fixedDeltaTime = mFixedTimestep;
            Time.maximumDeltaTime = mMaxFrameTime;

            mPreviousTimeScaleFactor = Time.timeScale;
            Time.timeScale = MAX_SLOW_FACTOR;
            mPhysicsDoneTime = Client.Logger.GetTime();
        }

        public void Stop()
        {
            Client.Logger.LogVerbose(LogCat.PHYSICS, "PhysxStop");
            IsRunning = false;

            Time.fixedDeltaTime = 10f;
            Time.maximumDeltaTime = 10f;
            // The saved scale is restored only while the marker is set, so calling this twice does
            // nothing more.
            if (Time.timeScale == MAX_SLOW_FACTOR) Time.timeScale = mPreviousTimeScaleFactor;
        }

        public void ResumeUnityPhysics()
        {
            if (Time.timeScale == MAX_SLOW_FACTOR)
            {
                Time.timeScale = mPreviousTimeScaleFactor;
                NeedsInit = true;
                Client.Logger.LogVerbose(LogCat.PHYSICS, "PhysxUpdateUnityPhysic");
            }
        }
    }
}
