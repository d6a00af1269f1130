using Testing;

namespace J
{
	/// <summary>
	/// Gearbox between the engine and the differentials: gear -1 is reverse, 0 neutral, 1 and up the forward gears.
	/// </summary>
	public class Gearbox : JX
	{
		/// <summary>Engaged gear.</summary>
		public int BDW { get; set; }

		/// <summary>The engine shifts the forward gears by itself.</summary>
		public bool BDw { get; set; }

		private readonly JX[] outputs = new JX[2];
		private JZ settings = new JZ();

		public override bool A(VehicleBase vehicle)
		{
			if (vehicle.Config != null)
			{
				settings = vehicle.Config.GearboxSettings;
			}
			return base.A(vehicle);
		}

		/// <summary>Connects a differential to output slot 0 or 1.</summary>
		public void A(int slot, JX output)
		{
			outputs[slot] = output;
			output.BDZ = this;
		}

		public int TopGear()
		{
			return settings.ForwardRatios.Length;
		}

		/// <summary>Ratio of the engaged gear, negative in reverse, 0 in neutral.</summary>
		public float Ratio()
		{
			if (BDW > 0 && BDW <= settings.ForwardRatios.Length)
			{
				return settings.ForwardRatios[BDW - 1];
			}
			if (BDW < 0)
			{
				return -settings.ReverseRatio;
			}
			return 0f;
		}

		public override void Drive(float torque)
		{
			BdA += torque;
			int count = OutputCount();
			if (count == 0)
			{
				return;
			}
			float outputTorque = torque * Ratio() / count;
			foreach (JX output in outputs)
			{
				if (output != null)
				{
					output.Drive(outputTorque);
				}
			}
		}

		public override float Speed()
		{
			int count = OutputCount();
			float sum = 0f;
			foreach (JX output in outputs)
			{
				if (output != null)
				{
					sum += output.Speed();
				}
			}
			BdB = count > 0 ? sum / count * Ratio() : 0f;
			return BdB;
		}

		private int OutputCount()
		{
			int count = 0;
			foreach (JX output in outputs)
			{
				if (output != null)
				{
					count++;
				}
			}
			return count;
		}

		public override void Reset()
		{
			BDW = 0;
			base.Reset();
		}
	}
}
