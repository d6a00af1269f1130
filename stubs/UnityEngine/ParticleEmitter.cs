// Stand-in for the Unity engine: the legacy particle emitter; particles are made, moved and expire for real (not drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleEmitter : Component
	{
		// Unity's defaults: 50 particles a second while emitting, each living one second.
		private const float EmissionRate = 50f;
		private const float Lifetime = 1f;
		private readonly List<Particle> live = new List<Particle>();
		private float emitDebt;

		public bool enabled { get; set; } = true;

		public bool emit { get; set; } = true;

		public float minSize { get; set; } = 0.1f;

		public float maxSize { get; set; } = 0.1f;

		public Vector3 worldVelocity { get; set; }

		public int particleCount
		{
			get { return this.live.Count; }
		}

		public Particle[] particles
		{
			get { return this.live.ToArray(); }
		}

		public void Emit(int count)
		{
			for (int i = 0; i < count; i++)
			{
				this.live.Add(new Particle
				{
					position = this.transform.position,
					velocity = this.worldVelocity,
					energy = Lifetime
				});
			}
		}

		// One frame of motion and ageing, plus the steady emission while emit is on.
		internal void Tick(float dt)
		{
			for (int i = this.live.Count - 1; i >= 0; i--)
			{
				Particle p = this.live[i];
				p.energy -= dt;
				if (p.energy <= 0f)
				{
					this.live.RemoveAt(i);
					continue;
				}
				p.position = p.position + p.velocity * dt;
				this.live[i] = p;
			}
			if (this.enabled && this.emit)
			{
				this.emitDebt += EmissionRate * dt;
				int n = (int)this.emitDebt;
				this.emitDebt -= n;
				this.Emit(n);
			}
		}
	}

	// Stand-in for the Unity engine: one particle of a ParticleEmitter.
	public struct Particle
	{
		public Vector3 position { get; set; }

		internal Vector3 velocity;
		internal float energy;
	}
}
