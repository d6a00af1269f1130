/*
 * Counts duel wins from two messages: each replay in a ReplayListHolder whose HasPlayer1Won() is
 * true, and each DuelMessage with duelId set. Each win passes 1 to the manager and checks the
 * stage again, triggering on a change.
 */
using Caching;

public class AchievementTriDuelWins : AchievementTri
{
    public AchievementTriDuelWins() 
    {
    }

    public override bool OnEvent(object message)
    {
        if(!base.OnEvent(message))
        {
            return false;
        }
        
        if(message is StateGameFriendDuel.ReplayListHolder)
        {
            StateGameFriendDuel.ReplayListHolder holder = message as StateGameFriendDuel.ReplayListHolder;
            
            // The stage is checked after every win in the list, so a list that crosses two
            // thresholds can trigger twice in one message.
            foreach(DuelReplay replay in holder.Replays)
            {
                if(replay.HasPlayer1Won())
                {
                    manager.GetStoredValue(id, 1);

                    if(this.UpdateStage())
                    {
                        this.Trigger();
                    }
                }
            }
        }
        else if(message is StateGameRaceSendDuel.DuelMessage)
        {
            StateGameRaceSendDuel.DuelMessage duelMessage = message as StateGameRaceSendDuel.DuelMessage;
            
            if(duelMessage.duelId)
            {
                manager.GetStoredValue(id, 1);
                
                if(this.UpdateStage())
                {
                    this.Trigger();
                }
            }
        }
        
        return true;
    }
}
