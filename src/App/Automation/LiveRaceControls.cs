/*
 * Keeps the race's drive control schemes and selects the active one from the user profile. Each
 * sample turns that scheme's throttle and steering into integers in the inherited currentKeys
 * array. The constructor builds the list before LoadSettings matches names against it.
 * SaveSettings copies camera tilt and scheme name from the mobile options into the profile, lets
 * each option unit save, and reloads when anything changed. Sample uses ReadSmoothedInput on
 * iPhone, on Android or when a feature flag is set, and ReadRawInput elsewhere.
 */
using System;
using Magic.Game.Common.User;
using Magic.Platform.State;
using UnityEngine;

namespace App.Automation
{
	public class LiveRaceControls : global::Physics.InputSampler
	{
		/// <summary>
		/// Returns the scheme at pendingCount, which starts at 0 and is only ever set by
		/// LoadSettings to an index inside the list.
		/// </summary>
		public global::Controls.DriveControls ResetSending()
		{
			return this.checkpoints[this.pendingCount];
		}

		public int CurrentSchemeIndex()
		{
			return this.pendingCount;
		}

		public System.Collections.Generic.List<global::Controls.DriveControls> Schemes()
		{
			return this.checkpoints;
		}

		public bool CameraTilt()
		{
			return this.cameraTilt;
		}

		/// <summary>
		/// Positions in this list are the indices held by pendingCount, and each controlName is
		/// what the profile's "CurrentScheme" value is matched against.
		/// </summary>
		public void BuildSchemes()
		{
			this.checkpoints = new System.Collections.Generic.List<global::Controls.DriveControls>
			{
				new global::Controls.AccelerometerSteering("TiltAuto", true),
				new global::Controls.AccelerometerSteering("TiltMan", false),
				new global::Controls.SteeringButtons("Digital"),
				new global::Controls.SteeringWheel("PadAuto", true),
				new global::Controls.SteeringWheel("PadMan", false)
			};
		}

		public void LoadSettings()
		{
			XmlDictionary<string> controls = State.ar<ProfileManager>().CurrentProfile.Controls; //get control settings from profile
			string value = string.Empty;

			//camera
			this.cameraTilt = false;
			// A missing key keeps false; bool.Parse accepts "True" or "False" in any letter case
			// and throws on any other text.
			if (controls.TryGetValue("CameraTilt", out value)) {
				this.cameraTilt = bool.Parse(value);
			}

			//current control scheme
			controls.TryGetValue("CurrentScheme", out value);
			// Every scheme loads its own settings. When no name matches, pendingCount keeps its
			// previous value, and with duplicate names the last match wins.
			for (int i = 0; i < this.checkpoints.Count; i++)
			{
				global::Controls.DriveControls scheme = this.checkpoints[i];
				scheme.LoadSettings();
				if (scheme.controlName == value)
				{
					this.pendingCount = i;
				}
			}
		}

		protected override void Sample()
		{
			if (global::Client.Logger.IsEnabled(global::RuntimeFlags.FeatureToggles.aiH) || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
			{
				this.ReadSmoothedInput();
				return;
			}
			this.ReadRawInput();
		}

		/// <summary>
		/// Slot 0 gets throttle, 1 steering and 4 keyboard steer, each times 1000 and truncated
		/// toward zero: 0.75 gives 750 and -0.4567 gives -456. Slot 3 is 1 while F5 is held.
		/// </summary>
		protected void ReadRawInput()
		{
			this.ResetSending().Update();
			float throttle = this.ResetSending().Throttle;
			float steering = this.ResetSending().Steering;
			float keyboardSteer = this.ResetSending().KeyboardSteer;
			base.currentKeys[0] = (int)(throttle * 1000f);
			base.currentKeys[4] = (int)(keyboardSteer * 1000f);
			base.currentKeys[1] = (int)(steering * 1000f);
			base.currentKeys[3] = (Input.GetKey(KeyCode.F5) ? 1 : 0);
		}

		public bool SaveSettings()
		{
			StateGameMobileOptions mobileOptions = State.ar<StateGameMobileOptions>(); //get mobile options
			XmlDictionary<string> controls = State.ar<ProfileManager>().CurrentProfile.Controls; //get control settings from profile
			bool save = false; //there was a change to save
			
			//camera
			string camTilt = string.Empty;
			if (controls.TryGetValue("CameraTilt", out camTilt)) {
				// A stored string that differs from the new one sets save, and a missing key also
				// counts as a change.
				save |= !camTilt.Equals(mobileOptions.CamTilt.ToString());
			} else {
				save = true;
			}
			controls["CameraTilt"] = mobileOptions.CamTilt.ToString(); //always save

			//current control scheme
			string scheme = string.Empty;
			if (controls.TryGetValue("CurrentScheme", out scheme)) {
				save |= !scheme.Equals(mobileOptions.CurrentRaceControlUnit.SchemeName);
			} else {
				save = true;
			}
			controls["CurrentScheme"] = mobileOptions.CurrentRaceControlUnit.SchemeName; //always save

			//control schemes seeting, sensitivity
			foreach (StateGameMobileOptions.ControlUnit item in mobileOptions.RaceControlUnits) {
				global::Controls.DriveControls unit = item.Unit;
				// The |= operator, unlike ||, still calls every unit's SaveSettings after a change
				// has already been found.
				save |= unit.SaveSettings();
			}
			
			// Reloading applies the new scheme index and camera tilt to this object; the profile
			// config below is written even when nothing changed.
			if (save)
				this.LoadSettings();

			State.ar<ProfileManager>().SaveConfig(); //profile save

			return save;
		}

		protected void ReadSmoothedInput()
		{
			this.ResetSending().Update();
			float throttle = this.ResetSending().Throttle;
			float steering = this.ResetSending().Steering;
			float keyboardSteer = this.ResetSending().KeyboardSteer;
			// The constructor sets smoothing to false and nothing in this class changes it, so
			// this branch writes the current values unaveraged.
			if (!this.smoothing)
			{
				base.currentKeys[0] = (int)(throttle * 1000f);
				base.currentKeys[1] = (int)(steering * 1000f);
			}
			else
			{
				// The ring buffer starts at zero, so a steady throttle of 1.0 yields 200, 400, 600
				// and 800, and reaches 1000 on the fifth sample.
				this.throttleSamples[this.sampleIndex] = throttle;
				this.steeringSamples[this.sampleIndex] = steering;
				this.sampleIndex++;
				if (this.sampleIndex >= 5)
				{
					this.sampleIndex = 0;
				}
				float throttleSum = 0f;
				float steeringSum = 0f;
				for (int i = 0; i < 5; i++)
				{
					throttleSum += this.throttleSamples[i];
					steeringSum += this.steeringSamples[i];
				}
				base.currentKeys[0] = (int)(throttleSum / 5f * 1000f);
				base.currentKeys[1] = (int)(steeringSum / 5f * 1000f);
			}
			// Keyboard steer is never averaged, and slot 3 is not written on this path.
			base.currentKeys[4] = (int)(keyboardSteer * 1000f);
		}

		private const int SampleCount = 5;

		private float[] steeringSamples = new float[5];

		private float[] throttleSamples = new float[5];

		private bool smoothing;

		private int sampleIndex;

		private bool cameraTilt;

		/// <summary>
		/// BuildSchemes must run before LoadSettings, because LoadSettings loops over the list it
		/// creates.
		/// </summary>
		public LiveRaceControls()
		{
			this.smoothing = false;
			this.pendingCount = 0;
			this.BuildSchemes();
			this.LoadSettings();
		}
	}
}
