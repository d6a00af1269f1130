/*
 * Extends the achievement server state with one StatsStore and one GameProgressStore, both created
 * in the constructor, and reloads both stores after the base A() has run so that they refer to the
 * profile current at that point.
 */
using Api.Requests;


namespace App.Experience
{
    public class XpProgressState : AchievementServer
    {
        private GameProgressStore gameProgress;

        private StatsStore stats;

        public XpProgressState()
        {
            this.SetStats(new StatsStore());
            this.SetGameProgress(new GameProgressStore());
        }

        public GameProgressStore GameProgress()
        {
            return this.gameProgress;
        }

        private void SetGameProgress(GameProgressStore value)
        {
            this.gameProgress = value;
        }

        public StatsStore Stats()
        {
            return this.stats;
        }

        private void SetStats(StatsStore value)
        {
            this.stats = value;
        }

        public override void A()
        {
            base.A();
            this.Stats().Reload();
            this.GameProgress().Reload();
        }
    }
}
