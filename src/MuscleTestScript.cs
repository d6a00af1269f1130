/*
 * Runs a physics ragdoll of a skier standing on a board body and advances it in fixed clock steps.
 * The ragdoll is built from two bone hierarchies, rooted at SkierRootBone and SkierRootBoneOutput.
 * BuildRig creates the clock, the ragdoll links, the board body and an AxlePhysics joint that ties
 * the two foot links and the pelvis to the board, then settles the rig once; mRagdoll and mAxle
 * stay null until it runs. With AutoUpdate on, Start builds the rig and LateUpdate runs as many
 * Simulate steps as frame time allows, each writing the board body back to the Board transform.
 * The ForceAnimation properties switch ragdoll joints and the axle through OnForceAnimChanged.
 */
using UnityEngine;
using System.Collections.Generic;

using Physics;
using Controls;
using AchievementsAndAds;
using J;


public partial class MuscleTestScript : MagicBehaviour {
	
	public GameObject AnimationRoot;
	/// <summary>
	/// Each Simulate step clears force and torque on every body here and integrates them all;
	/// BuildRig fills the list, and the board body joins only when AutoUpdate is on.
	/// </summary>
	public List<RigidBody> RigidBodies = new List<RigidBody>();
	public DoubleVector3 ApplyAcceleration;
	/// <summary>
	/// When false, Start builds nothing and LateUpdate returns at once, so the caller must call
	/// BuildRig and Simulate itself.
	/// </summary>
	public bool AutoUpdate = false;
	public Transform Board;
	public Transform RenderRoot;
	public Transform SkierRootBone;
	public Transform SkierRootBoneOutput;
	
	public float DeltaTime;
	public float CurrentTime;
	public float MaxDeltaTime = 0.1f;
	/// <summary>
	/// Read only under AutoUpdate in Simulate: true puts a downward force on the axle's first body
	/// with an upward kick once it drops below Y 0, false pins that body at the origin.
	/// </summary>
	public bool Jump = false;
	
	private AxlePhysics mAxle;
	
	private RigidBody mBoardBody;
	private bool mForceAnimation = false;
	private bool mRequestedForceAnimation = false;
	/// <summary>
	/// The setter records the request in mRequestedForceAnimation, then forces the value to true
	/// while ForceForceAnimation is on, and fires OnForceAnimChanged only when the effective value
	/// changes; with the override on, setting false keeps true and fires nothing.
	/// </summary>
	public bool ForceAnimation
	{
		get
		{
			return mForceAnimation;
		}
		set
		{
			mRequestedForceAnimation = value;
			
			if (ForceForceAnimation)
				value = true;
			
			if (mForceAnimation != value)
			{
				mForceAnimation = value;
				OnForceAnimChanged(mForceAnimation);
			}
		}
	}
	
	private bool mForceForceAnimation = false;   
	/// <summary>
	/// Passes straight through to mAxle.useDynamicHeight, so it needs BuildRig to have created
	/// mAxle first.
	/// </summary>
	public bool CalculateExtraHeight
	{
		get
		{
			return mAxle.useDynamicHeight;
		}
		
		set
		{
			mAxle.useDynamicHeight = value;
		}
	}

	/// <summary>
	/// Turning this on forces the effective state to true and fires the callback if it was false;
	/// turning it off re-applies the last requested value through ForceAnimation, so a false
	/// requested meanwhile takes effect then.
	/// </summary>
	public bool ForceForceAnimation
	{
		get
		{
			return mForceForceAnimation;
		}
		set
		{
			mForceForceAnimation = value;
			
			if (mForceForceAnimation)
			{
				if (mForceAnimation != mForceForceAnimation)
				{
					mForceAnimation = mForceForceAnimation;
					OnForceAnimChanged(mForceAnimation);
				}
			}
			else
				ForceAnimation = mRequestedForceAnimation;
		}
	}
       
	private IClock mClock;
	private Ragdoll mRagdoll;
	private BoneNode mInputBone;
	private BoneNode mOutputBone;
	
	/// <summary>
	/// The rig is built here only under AutoUpdate, and the board body's orientation then starts
	/// from the Board transform's rotation.
	/// </summary>
	public override void Start()
	{
		base.Start();
		
		if(AutoUpdate)
		{
			BuildRig();

			if (Board != null)
			{
				mBoardBody.Orientation = new Matrix3(Board.rotation);
				Client.Logger.Log("inital rotation: " + mBoardBody.Orientation);
			}
		}
	}
	
	/// <summary>
	/// Puts the rig back at rest against board state k: it copies k into the board body, clears
	/// every force and torque, and repeats the settling sequence from the end of BuildRig,
	/// finishing with ApplyRootPose.
	/// </summary>
	public void ResetSimulation(RigidBody k)
	{
		mBoardBody.CopyFrom(k);
		mRagdoll.Initialize();
		
		foreach(RigidBody body in RigidBodies)
		{
			body.Torque = DoubleVector3.Zero;
			body.SetForce(new DoubleVector3(0, 0, 0));
		}
		
		mRagdoll.SolveVelocities(mClock);
		mAxle.SolveVelocity(mClock);
		mAxle.UpdateWheelPositions();
		((ConstraintJoint)mAxle).SolvePosition();
		mRagdoll.ComputeJointFrames();
		mRagdoll.SyncFromRoot();
		mRagdoll.ResetPose();
		mRagdoll.ApplyRootPose();
	}
	
	/// <summary>
	/// Each AddLink call uses the local parameters as they stand, so a group of links shares
	/// whatever mass, limits, stiffness, offset and damping were last assigned above it, and
	/// changing one value affects every later link until it is reassigned. A dynamic link's inertia
	/// is its shape tensor times mass times inertiaScale.
	/// </summary>
	public void BuildRig()
	{
		mClock = new FixedClock(100d);
		
		mInputBone = BoneNode.Build(SkierRootBone, null);
		mOutputBone = BoneNode.Build(SkierRootBoneOutput, null);
		
		mRagdoll = new Ragdoll(mClock, mInputBone, mOutputBone, true);

		Matrix3 torsoShape = EllipsoidInertia(
			new DoubleVector3(0.13f, 0.15f, 0.12f));

		Matrix3 limbShape = BoxInertia(
			new DoubleVector3(0.05f, 0.13f, 0.05f));
		
		Matrix3 shinShape = BoxInertia(
			new DoubleVector3(0.1f, 0.16f, 0.05f));
		
		Matrix3 neckShape = EllipsoidInertia(
			new DoubleVector3(0.13f, 0.13f, 0.13f));
		
		Matrix3 chestShape = EllipsoidInertia(
			new DoubleVector3(0.05f, 0.051f, 0.051f));
		
		DoubleVector3 offset = DoubleVector3.Zero;
		float mass = 20;
		float inertiaScale = 40;
		Matrix3 inertia = torsoShape * mass * inertiaScale;
		Matrix3 massMatrix = Matrix3.Identity() * mass; 
		bool collides = true;
		float damping = 0.2f;
		float friction = 0;
		bool isDynamic = true;
		
		DoubleVector3 limits = new DoubleVector3(0.01f, float.MaxValue, 0.01f);
		DoubleVector3 stiffness = new DoubleVector3(10, 0, 20);
		
		bool enableLimits = true;
		bool enableSpring = true;
		
		ChainLink pelvis = mRagdoll.AddLink("bkn_c", null, offset, mass, inertia, 
			massMatrix, collides, damping, friction, 
			isDynamic, limits, stiffness, enableLimits, enableSpring);
		RigidBodies.Add (pelvis.Body);
		mass = 25;
		stiffness = new DoubleVector3(0, 10, 5);
		limits = DoubleVector3.Zero;
		massMatrix = Matrix3.Identity() * mass; 
		// Example: limbShape is about (0.00647, 0.00167, 0.00647), so the thighs at mass 25 and
		// scale 40 get roughly (6.47, 1.67, 6.47).
		inertia = limbShape * mass * inertiaScale;

		ChainLink rightThigh = mRagdoll.AddLink("hft_r", "kni_r", offset, mass, inertia, 
			massMatrix, collides, damping, friction, 
			isDynamic, limits, stiffness, enableLimits, enableSpring);
		RigidBodies.Add (rightThigh.Body);
		
		ChainLink leftThigh = mRagdoll.AddLink("hft_l", "kni_l", offset, mass, inertia, 
			massMatrix, collides, damping, friction, 
			isDynamic, limits, stiffness, enableLimits, enableSpring);
		RigidBodies.Add (leftThigh.Body);
		
		mass = 10;
		limits = new DoubleVector3(float.MaxValue, 1.3f, 0.3f);
		stiffness = new DoubleVector3(0, 14, 14);
		
		massMatrix = Matrix3.Identity() * mass; 
		inertia = shinShape * mass * inertiaScale;
		
		ChainLink rightShin = mRagdoll.AddLink("kni_r", "frs_r", offset, mass, inertia, 
			massMatrix, collides, damping, friction, 
			isDynamic, limits, stiffness, enableLimits, enableSpring);
		RigidBodies.Add (rightShin.Body);
		ChainLink leftShin = mRagdoll.AddLink("kni_l", "frs_l", offset, mass, inertia, 
			massMatrix, collides, damping, friction, 
			isDynamic, limits, stiffness, enableLimits, enableSpring);
		RigidBodies.Add (leftShin.Body);

		limits = new DoubleVector3(0.07f, float.MaxValue, 0.07f);
		stiffness = new DoubleVector3(2, 0, 2);
		mass = 3;
		massMatrix = Matrix3.Identity() * mass; 
		inertia = limbShape * mass * inertiaScale;

		ChainLink rightForearm = mRagdoll.AddLink("elb_2_r", "hnd_r", offset, mass, inertia, 
			massMatrix, collides, damping, friction, 
			isDynamic, limits, stiffness, enableLimits, enableSpring);
		RigidBodies.Add (rightForearm.Body);
		ChainLink leftForearm = mRagdoll.AddLink("elb_2_l", "hnd_l", offset, mass, inertia, 
			massMatrix, collides, damping, friction, 
			isDynamic, limits, stiffness, enableLimits, enableSpring);
		RigidBodies.Add (leftForearm.Body);

		limits = new DoubleVector3(0.2f, float.MaxValue, 0.2f);
		stiffness = new DoubleVector3(15, 0, 15);
		mass = 5;
		massMatrix = Matrix3.Identity() * mass; 
		inertia = limbShape * mass * inertiaScale;
			
		
		ChainLink rightUpperArm = mRagdoll.AddLink("slt_2_r", "elb_2_r", offset, mass, inertia,
			massMatrix, collides, damping, friction,
			isDynamic, limits, stiffness, enableLimits, enableSpring);
		RigidBodies.Add (rightUpperArm.Body);
		ChainLink leftUpperArm = mRagdoll.AddLink("slt_2_l", "elb_2_l", offset, mass, inertia, 
			massMatrix, collides, damping, friction, 
			isDynamic, limits, stiffness, enableLimits, enableSpring);
		RigidBodies.Add (leftUpperArm.Body);

		limits = new DoubleVector3(0.15f, float.MaxValue, 0);
		stiffness = new DoubleVector3(4, 0, 2);
		mass = 10;
		offset = DoubleVector3.Zero;
		massMatrix = Matrix3.Identity() * mass; 
		inertia = torsoShape * mass * inertiaScale;

		ChainLink back = mRagdoll.AddLink("rkn_c", "slt_c", offset, mass, inertia, 
			massMatrix, collides, damping, friction, 
			isDynamic, limits, stiffness, enableLimits, enableSpring);
		RigidBodies.Add (back.Body);
		massMatrix = Matrix3.Identity() * mass; 
		inertia = chestShape * mass * inertiaScale;
		
		ChainLink chest = mRagdoll.AddLink("brs_c", "slt_c", offset, mass, inertia, 
			massMatrix, collides, damping, friction, 
			isDynamic, limits, stiffness, enableLimits, enableSpring);
		RigidBodies.Add (chest.Body);
		
		offset = new DoubleVector3(0, 0.2f, 0);
		mass = 6;
		stiffness = new DoubleVector3(10, 0, 20);
		limits = new DoubleVector3(0.08f, float.MaxValue, 0.04f);
		
		massMatrix = Matrix3.Identity() * mass; 
		inertia = neckShape * mass * inertiaScale;
		ChainLink neck = mRagdoll.AddLink("hls_1_c", null, offset, mass, inertia, 
			massMatrix, collides, damping, friction, 
			isDynamic, limits, stiffness, enableLimits, enableSpring);
		RigidBodies.Add (neck.Body);
		
		mass = 2;
		stiffness = DoubleVector3.Zero;
		limits = DoubleVector3.Zero;
		offset = new DoubleVector3(0, 0, -0.6f);
		massMatrix = Matrix3.Identity() * 0.1f; 
		inertia = Matrix3.Identity() * 0.1f;
		ChainLink rightPole = mRagdoll.AddLink("ctrl_stk_r", null, offset, mass, inertia, 
			massMatrix, collides, damping, friction, 
			isDynamic, limits, stiffness, enableLimits, enableSpring);
		RigidBodies.Add (rightPole.Body);
		
		ChainLink leftPole = mRagdoll.AddLink("ctrl_stk_l", null, offset, mass, inertia, 
			massMatrix, collides, damping, friction, 
			isDynamic, limits, stiffness, enableLimits, enableSpring);
		
		rightPole.IsKinematic = true;
		leftPole.IsKinematic = true;
		
		RigidBodies.Add (leftPole.Body);

		damping = 0.05f;
		friction = 0;
		
		limits = new DoubleVector3(0.1f, float.MaxValue, 0.01f);
		stiffness = new DoubleVector3(100, 0, 20);

		isDynamic = false;
		mass = 5;
		offset = new DoubleVector3(0f, -0.1f, 0f);
		massMatrix = Matrix3.Identity() * 0.1f;
		inertia = Matrix3.Identity() * 0.1f;
		
		ChainLink rightFoot = mRagdoll.AddLink("frs_r", null, offset, mass, inertia, 
			massMatrix, collides, damping, friction, 
			isDynamic, limits, stiffness, enableLimits, enableSpring);
		RigidBodies.Add (rightFoot.Body);

		ChainLink leftFoot = mRagdoll.AddLink("frs_l", null, offset, mass, inertia, 
			massMatrix, collides, damping, friction, 
			isDynamic, limits, stiffness, enableLimits, enableSpring);
		RigidBodies.Add (leftFoot.Body);
		
		// A positive Time turns on the speed-squared drag in Simulate; 0.5 × 0.01 is 0.005, and no
		// other link sets it here.
		rightFoot.Body.Time = 0.5f*0.01f;
		leftFoot.Body.Time = 0.5f*0.01f;
		

		mRagdoll.BuildHierarchy ();
		
		mRagdoll.SetDamping (true);
		
		Matrix3 boardInertia = Matrix3.Diagonal(80, 80, 80);
		mBoardBody = new RigidBody(boardInertia, 40, DoubleVector3.Zero, Matrix3.Identity());
	
		if(AutoUpdate)
			RigidBodies.Add(mBoardBody);
		
		mAxle = new AxlePhysics(rightFoot, leftFoot, pelvis, mBoardBody);
		
		// The axle stays inactive until OnForceAnimChanged turns it on, and its wheels stay off
		// during the settling pass below until the last line of BuildRig enables them.
		mRagdoll.SetJointsDisabled(false);
		mAxle.SetActive(false);
		mAxle.SetWheelsActive(false);
		
		mRagdoll.Initialize();
		
		foreach(RigidBody body in RigidBodies)
		{
			body.Torque = DoubleVector3.Zero;
			body.SetForce(new DoubleVector3(0, 0, 0));
		}
			
		mRagdoll.SolveVelocities(mClock);
		mAxle.SolveVelocity(mClock);
		mAxle.UpdateWheelPositions();
		((ConstraintJoint)mAxle).SolvePosition();
		mRagdoll.ComputeJointFrames();
		mRagdoll.SyncFromRoot();
		mRagdoll.ResetPose();
		mRagdoll.SetJointsDisabled(false);
		mAxle.SetWheelsActive(true);
	}
	
	/// <summary>
	/// Per-unit-mass inertia of a solid box with half-extents q, (b² + c²)/3 on each axis; (0.05,
	/// 0.13, 0.05) gives about 0.00647, 0.00167 and 0.00647.
	/// </summary>
	Matrix3 BoxInertia(DoubleVector3 q)
	{
		double x = 0.3333f * (q.Y * q.Y + q.Z * q.Z);
		double y = 0.3333f * (q.X * q.X + q.Z * q.Z);
		double z = 0.3333f * (q.X * q.X + q.Y * q.Y);

		return new Matrix3(x, y, z);
	}
	
	/// <summary>
	/// Same for a solid ellipsoid with semi-axes q, (b² + c²)/5 per axis; the torso's (0.13, 0.15,
	/// 0.12) gives 0.2 × 0.0369 = 0.00738 on X.
	/// </summary>
	Matrix3 EllipsoidInertia(DoubleVector3 q)
	{
		double x = 0.2f * (q.Y * q.Y + q.Z * q.Z);
		double y = 0.2f * (q.X * q.X + q.Z * q.Z);
		double z = 0.2f * (q.X * q.X + q.Y * q.Y);
		
		return new Matrix3(x, y, z);
	}
	
	public Ragdoll.PoseStore CaptureState()
	{
		Ragdoll.PoseStore k = new Ragdoll.PoseStore();
		k.Save(mRagdoll);
		
		return k;
	}
	
	public void ApplyState(Ragdoll.PoseStore k)
	{
		k.Restore(mRagdoll);
	}
	
	public void SetTimeScale(float k)
	{
		mRagdoll.Interpolate(k);
	}
	
	public void LateUpdate()
	{
		if(!AutoUpdate)
			return;
			
		DeltaTime = Time.deltaTime;
			
		// Clamping keeps one long frame from queueing a burst of steps, so a 0.5 s hitch adds only
		// 0.1 to CurrentTime.
		if (DeltaTime > MaxDeltaTime)
			DeltaTime = MaxDeltaTime;
		
		CurrentTime += DeltaTime;
		
		float timeDifference = (float)(CurrentTime - mClock.GetTime());
		// Only whole steps are counted: a gap of 0.035 with a step of 0.01 gives 3, and the
		// fraction is dropped.
		int stepsRequired = (int)(timeDifference / mClock.GetTimeStep());  
		
		// Debug mode or allowed fast-forward replaces the computed count with a fixed 50 or 10
		// steps per frame, whatever time has passed.
		if (Client.Logger.IsDebug())
			stepsRequired = 50;
		else if (Client.Logger.AllowFastForward)
			stepsRequired = 10;
			
		
		for (int i = 0; i < stepsRequired; i++)
		{					
			Simulate(mBoardBody);
		}
	
	}
	
	public void SetWorldEnabled(bool k)
	{
		mRagdoll.Active = k;
	}
	
	/// <summary>
	/// This does nothing before BuildRig. A true value disables the ragdoll joints and activates
	/// the axle, and false does the reverse; in both cases the wheels are switched on and the
	/// ragdoll's started flag is cleared.
	/// </summary>
	private void OnForceAnimChanged(bool k)
	{
		if (mRagdoll == null)
			return;
		
		mRagdoll.SetStarted(false);
		mRagdoll.SetJointsDisabled(k);
		mAxle.SetActive(k);
		
		mAxle.SetWheelsActive(true);
				
	}
	
	/// <summary>
	/// One fixed step, run in order. It clears forces and adds drag, solves velocities, copies the
	/// board state from k and applies ApplyAcceleration. It then integrates forces twice around
	/// three rounds of axle and joint iterations, integrates positions once, resets the pose,
	/// advances StepCount and updates Board.
	/// </summary>
	public void Simulate(RigidBody k)
	{
		mRagdoll.Initialize();
		
		foreach(RigidBody body in RigidBodies)
		{
			body.Torque = DoubleVector3.Zero;
			body.SetForce(new DoubleVector3(0, 0, 0));
			// Quadratic drag: velocity is momentum times inverse mass, and the added force is
			// -|v|² × Time × v. A foot moving at 2 with Time 0.005 gets -0.02 × v, a force of 0.04
			// against its motion.
			if (body.Time > 0)
			{
				DoubleVector3 velocity = body.Momentum;
				velocity *= body.InverseMass;
				float speed = (float)velocity.Length();
				body.AddForce(-speed * speed * body.Time * velocity);
			}
			
		}
		
		mAxle.SolveVelocity(mClock);
		mRagdoll.SolveVelocities(mClock);
		
		mBoardBody.CopyFrom(k);
		
		
		mRagdoll.ApplyImpulse(ApplyAcceleration);
		
		if (AutoUpdate)
		{
			// The force is (0, -9.81, 0) × 40, so its Y component is -392.4; the upward impulse of
			// 100 is added only while BodyA is below Y 0.
			if (Jump)
			{
				mAxle.BodyA.SetForce(new DoubleVector3(0, -9.81f, 0) * (40)); // Force.
				if (mAxle.BodyA.Position.Y < 0)
					mAxle.BodyA.AddImpulse(DoubleVector3.AxisY * (100)); //impulse	
				
			}
			else
				mAxle.BodyA.Position = DoubleVector3.Zero;
			
		}
		
		foreach(RigidBody q in RigidBodies)
		{
			q.IntegrateForces(mClock.GetTimeStep());
		}
		
		for (int i = 0; i < 3; i++)
		{
			mAxle.Iterate(mClock, 1, 3);
			mRagdoll.SolveJoints();
		}
		
		for (int i = 0; i < 2; i++)
		{
			mAxle.Iterate(mClock, 1, 1);
			mRagdoll.SolveJoints();
		}
		
		foreach(RigidBody q in RigidBodies)
		{
			q.IntegrateForces(mClock.GetTimeStep());
		}
		
		for (int i = 0; i < 4; i++)
		{
			mAxle.Iterate(mClock, 1, 15);
			mRagdoll.SolveJoints();
		}
		
		foreach(RigidBody q in RigidBodies)
		{
			q.IntegratePosition(mClock.GetTimeStep());
		}
		
		mRagdoll.ResetPose();

		mClock.StepCount++;
		
		if(Board != null)
		{
			Board.position = mBoardBody.Position.AsVector3();
			Board.rotation = mBoardBody.Orientation.ToRotation().AsQuaternion();
		}
	}
}
