using Physics;

/// <summary>The calls the skier physics makes on the ragdoll.</summary>
public partial class MuscleTestScript
{
	/// <summary>Puts the ragdoll at rest on the board body (after a beam).</summary>
	public void ForceVelocity( RigidBody board )
	{
		ResetSimulation( board );
	}

	/// <summary>One ragdoll step against the board body.</summary>
	public void SetPhysicsVelocity( RigidBody board )
	{
		Simulate( board );
	}

	public Ragdoll.PoseStore GetAnimationState()
	{
		return CaptureState();
	}

	public void SetAnimationState( Ragdoll.PoseStore state )
	{
		ApplyState( state );
	}
}
