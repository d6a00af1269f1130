using System.Collections.Generic;
using UnityEngine;

namespace Physics
{
	/// <summary>
	/// The parts of a skier model the physics and the effects drive: the animated root, the rig,
	/// and the two sets of snow emitters (names with "Large" are the big puffs).
	/// </summary>
	public class SkierModel
	{
		public readonly GameObject Root;
		public readonly Transform SkierAnimationRoot;
		public readonly Transform SkierRig;
		public readonly ParticleEmitter[] SkierSnowParticles;
		public readonly ParticleEmitter[] SkierLargeSnowParticles;

		public SkierModel( GameObject root )
		{
			Root = root;

			Animation animation = root.GetComponentInChildren<Animation>();
			if ( animation == null )
			{
				animation = root.AddComponent<Animation>();
			}
			SkierAnimationRoot = animation.transform;

			Transform rig = root.transform.Find( "SkierRig" );
			SkierRig = rig != null ? rig : root.transform;

			List<ParticleEmitter> small = new List<ParticleEmitter>();
			List<ParticleEmitter> large = new List<ParticleEmitter>();
			foreach ( ParticleEmitter emitter in root.GetComponentsInChildren<ParticleEmitter>() )
			{
				if ( emitter.name.Contains( "Large" ) )
				{
					large.Add( emitter );
				}
				else
				{
					small.Add( emitter );
				}
			}
			SkierSnowParticles = small.ToArray();
			SkierLargeSnowParticles = large.ToArray();
		}
	}
}
