/*
 * Gives the manager, config and XP code one fixed set of entry points onto an achievement. Every
 * public member casts the instance to AchievementTri and calls the matching method there, so game
 * events (state changes, crashes, camera commands, checkpoints, race status, scores) and stage
 * checks all reach the same object. The protected kB, ke and kb properties look up their target
 * again on each read and cache nothing.
 */
using App.Ui;
using Controls;
using Physics;

namespace AchievementsAndAds
{
	/// <summary>
	/// What the manager, config and XP code read from an achievement. AchievementTri is the only
	/// kind, so every short name here forwards to its named member.
	/// </summary>
	public abstract class AchievementKey
	{
		/// <summary>
		/// The cast has no type test, so a subclass that is not AchievementTri throws
		/// InvalidCastException on the first member it uses.
		/// </summary>
		private AchievementTri Tri { get { return (AchievementTri)this; } }
		protected Api.Requests.AchievementStore kB { get { return Api.Requests.AchievementServer.B().a(); } }
		protected int ke { get { return Tri.GetId(); } }
		protected ModeGameRace kb { get { return State.ar<ModeGameRace>(); } }

		public int GetValue() { return Tri.GetValue(); }
		public string FormatValue(AchievementConfig.AchievementWindow window) { return Tri.FormatValue(window); }
		public int a() { return Tri.GetId(); }
		public int b() { return Tri.GetWeatherId(); }
		public int c() { return Tri.GetValue(); }
		public bool C() { return Tri.ShouldSendToServer(); }
		public bool d() { return Tri.HasMultipleWindows(); }
		public AchievementLevel E() { return Tri.GetStage(); }
		public AchievementLevel e() { return Tri.GetPreviousStage(); }
		public XmlAppTriggeredAchievement F() { return Tri.GetXml(); }
		public string B() { return Tri.GetName(); }
		public bool A() { return Tri.IsOutsideRace(); }
		public bool h() { return Tri.UpdateStage(); }
		public void K() { Tri.Trigger(); }
		public void G() { Tri.OnTick(); }
		public void I() { Tri.Refresh(); }
		/// <summary>
		/// Makes the same call as K; both run Trigger.
		/// </summary>
		public void Complete() { Tri.Trigger(); }
		/// <summary>
		/// Unlike h, discards the bool that UpdateStage returns.
		/// </summary>
		public void TryApplyServerProgress() { Tri.UpdateStage(); }
		public void A(SkierPhysic newSkier) { Tri.SetSkier(newSkier); }
		public void A(ControlNode previous, ControlNode next) { Tri.OnStateChanged(previous, next); }
		public void A(CrashEvent crash) { Tri.OnCrash(crash); }
		public void A(CameraCommand command) { Tri.OnCameraCommand(command); }
		public void A(CheckpointInfo checkpoint) { Tri.OnCheckpoint(checkpoint); }
		public void A(RaceStatusEvent statusEvent) { Tri.OnRaceStatus(statusEvent); }
		public void A(ScoreEvent score) { Tri.OnScore(score); }
	}
}
