/*
 * Emits snow particles from the skier's emitters on each call until the skier's D() status reaches
 * FINISHANIMATION or a later one. Size and direction depend on the board's sideways slip, the
 * skier's maximum speed and the weather, and larger particles burst every fifteenth frame.
 */
namespace Physics
{
	public class SnowSpray
	{
		Controls.BoardPhysics board;
		bool initialized;
		SkierPhysic physic;
		float baseSize;
		Magic.Game.Common.User.Weather weather;

		public SnowSpray(SkierPhysic physic, Controls.BoardPhysics board, Magic.Game.Common.User.Weather weather)
		{
			this.physic = physic;
			this.board = board;
			this.weather = weather;
		}

		public void EmitSnow(int frame)
		{
			if (((Skier) physic).D() >= Skier.SkierStatus.FINISHANIMATION)
			{
				return;
			}
			if (initialized == false)
			{
				initialized = true;
				// The base size is read once, from the first emitter's minSize or as 0.5 when
				// there are no emitters, because the loop below overwrites minSize on each call.
				if (physic.qy.SkierSnowParticles.Length > 0)
				{
					baseSize = physic.qy.SkierSnowParticles[0].minSize;
				}
				else
				{
					baseSize = 0.5F;
				}
			}
			float gr = UnityEngine.Mathf.Abs((float) board.LateralSpeed - (float) board.ForwardSpeed);
			float multiplier = 0.0f;
			// Spray needs the lateral offset to outweigh the forward one; e.g. lateral 3 and
			// forward -1 give a multiplier of min(1, 4 / 5) = 0.8.
			if (UnityEngine.Mathf.Abs((float) physic.GetLateralOffset()) > UnityEngine.Mathf.Abs((float) physic.GetForwardOffset()))
			{
				multiplier = UnityEngine.Mathf.Min(1, UnityEngine.Mathf.Abs((float) physic.GetLateralOffset() - (float) physic.GetForwardOffset()) / 5);
			}

			if (!physic.IsSimulationActive() && !physic.HasCrashCountdown() && multiplier > 0.0f)
			{
				// Speed factor; e.g. a maximum speed of 25 gives (25 - 5) / 20 = 1, and the result
				// is kept within 0.5..1.25.
				float fw = ((float)physic.GetMaxSpeed()-5.0F)/20.0F;
				fw = UnityEngine.Mathf.Clamp(fw, 0.5F, 1.25F);
				UnityEngine.Vector3 vector = board.GetRightEdge().A()*gr*fw*0.5F + board.GetFrontEdge().A();
				float froof = 1.0f;
				float froof2 = 1.0f;
				// Ice makes small spray smaller and large bursts weaker, while snow makes small
				// spray larger and large bursts much smaller.
				if (weather == Magic.Game.Common.User.Weather.ICE)
				{
					froof = 0.8f;
					froof2 = 0.7f;
				}
				else if (weather == Magic.Game.Common.User.Weather.SNOW)
				{
					froof = 1.2f;
					froof2 = 0.4f;
				}

				if (board.LateralSpeed-board.ForwardSpeed < 0)
				{
					vector *= -1;
				}
				foreach (UnityEngine.ParticleEmitter particle in physic.qy.SkierSnowParticles)
				{
					float m2 = baseSize * fw * multiplier * froof;
					particle.minSize = m2;
					particle.maxSize = m2 * 1.2f;
					particle.worldVelocity = vector;
					particle.Emit(1);
				}
				if (frame % 15 == 0 && multiplier>0.2f)
				{
					float m2 = 2.5f * multiplier * froof2;
					for (int i = 0; i < physic.qy.SkierLargeSnowParticles.Length; i++)
					{
						physic.qy.SkierLargeSnowParticles[i].minSize = m2;
						physic.qy.SkierLargeSnowParticles[i].maxSize = m2 * 1.2f;
						physic.qy.SkierLargeSnowParticles[i].worldVelocity = board.GetVelocity().A() * 0.5f;
						physic.qy.SkierLargeSnowParticles[i].Emit(1);
					}
				}
			}
		}
	}
}
