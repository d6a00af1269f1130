using System;

namespace J
{
	/// <summary>
	/// Engine: torque from a curve over rpm times the throttle, less friction, passed through the clutch to the
	/// gearbox; its speed follows the driveline as far as the clutch is closed. It also shifts an automatic gearbox.
	/// </summary>
	public class Engine : JX
	{
		public class Settings
		{
			public float IdleRpm = 900f;
			/// <summary>Rpm at which an automatic gearbox shifts up.</summary>
			public float BDU = 5500f;
			public float ShiftDownRpm = 2500f;
			/// <summary>Redline rpm.</summary>
			public float BDT = 6500f;
			/// <summary>Highest rpm; the limiter cuts the torque there.</summary>
			public float BDs = 7000f;
			public float PeakTorque = 350f;
			public float PeakTorqueRpm = 4000f;
			/// <summary>Friction torque at the highest rpm (it grows linearly with rpm).</summary>
			public float FrictionTorque = 50f;
			public float BoostFactor = 1.2f;
			public float ShiftTime = 0.2f;
			public float Inertia = 0.2f;
		}

		private const float RpmPerRadian = (float)(60.0 / (2.0 * Math.PI));

		private readonly Settings settings = new Settings();
		private JX output;
		private float shiftTimer;

		public Engine()
		{
			b(settings.Inertia);
			Reset();
		}

		public Settings BDm
		{
			get { return settings; }
		}

		/// <summary>Engine speed in rpm.</summary>
		public float BDO
		{
			get { return BdB * RpmPerRadian; }
		}

		/// <summary>Throttle, 0 to 1.</summary>
		public float BDo { get; set; }

		/// <summary>Clutch, 0 open to 1 closed.</summary>
		public float BDM { get; set; }

		/// <summary>Boost: the torque curve is raised by BoostFactor.</summary>
		public bool BDn { get; set; }

		/// <summary>Connects the gearbox (slot 0).</summary>
		public void A(int slot, JX gearbox)
		{
			output = gearbox;
			gearbox.BDZ = this;
		}

		/// <summary>A gear shift is under way (the clutch stays open until it ends).</summary>
		public bool A()
		{
			return shiftTimer > 0f;
		}

		/// <summary>Ends the gear shift under way.</summary>
		public void a()
		{
			shiftTimer = 0f;
		}

		/// <summary>Sets the engine speed and the throttle in percent.</summary>
		public void A(float rpm, float throttlePercent)
		{
			BdB = rpm / RpmPerRadian;
			BDo = throttlePercent / 100f;
		}

		/// <summary>Net torque at the present rpm and throttle.</summary>
		public float Torque()
		{
			float rpm = BDO;
			float offPeak = (rpm - settings.PeakTorqueRpm) / settings.PeakTorqueRpm;
			float curve = Math.Max(0f, settings.PeakTorque * (1f - offPeak * offPeak));
			if (BDn)
			{
				curve *= settings.BoostFactor;
			}
			if (rpm >= settings.BDs)
			{
				curve = 0f;
			}
			float friction = settings.FrictionTorque * rpm / settings.BDs;
			return curve * BDo - friction;
		}

		/// <summary>Works out the torque for this step and drives the gearbox with the clutch's share of it.</summary>
		public void Update(float deltaTime)
		{
			shiftTimer = Math.Max(0f, shiftTimer - deltaTime);
			BdA = Torque();
			if (Coupled())
			{
				output.Drive(BdA * BDM);
			}
		}

		/// <summary>Moves the engine speed on after the wheels have turned, then shifts an automatic gearbox.</summary>
		public void A(float deltaTime)
		{
			float clutch = Coupled() ? BDM : 0f;
			float freeSpeed = BdB + BdA * (1f - clutch) * base.a() * B() * deltaTime;
			float speed = freeSpeed;
			if (clutch > 0f)
			{
				speed = freeSpeed * (1f - clutch) + Math.Abs(output.Speed()) * clutch;
			}
			BdB = Math.Min(Math.Max(speed, settings.IdleRpm / RpmPerRadian), settings.BDs / RpmPerRadian);
			ShiftAutomatic();
		}

		private bool Coupled()
		{
			return output != null && !A() && BDM > 0f;
		}

		private void ShiftAutomatic()
		{
			Gearbox gearbox = output as Gearbox;
			if (gearbox == null || !gearbox.BDw || gearbox.BDW < 1 || A() || BDM < 1f)
			{
				return;
			}
			float rpm = BDO;
			if (rpm > settings.BDU && gearbox.BDW < gearbox.TopGear())
			{
				gearbox.BDW++;
			}
			else if (rpm < settings.ShiftDownRpm && gearbox.BDW > 1)
			{
				gearbox.BDW--;
			}
			else
			{
				return;
			}
			shiftTimer = settings.ShiftTime;
			BDM = 0f;
		}

		public override void Reset()
		{
			base.Reset();
			BdB = settings.IdleRpm / RpmPerRadian;
			BDo = 0f;
			BDM = 0f;
			shiftTimer = 0f;
		}
	}
}
