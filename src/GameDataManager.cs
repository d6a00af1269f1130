/*
 * Stores competition ranks per nickname of the current profile and tracks whether they must be
 * requested again; tournament entries are held in a public list.
 */
using System.Collections.Generic;
using Data.Models;
using Client;

public class GameDataManager : State 
{ 
    public class PlaceholderData
    {
    }

    public List<TournamentEntry> TournamentData;

    private Dictionary<string, Dictionary<int, CompetitionRank>> mRanks = new Dictionary<string, Dictionary<int, CompetitionRank>>();
    public Dictionary<int, CompetitionRank> CompetitionRanks 
    { 
        get
        {
            Dictionary<int, CompetitionRank> r;
            // Returns null while the current nickname has no stored ranks.
            mRanks.TryGetValue(GetManager<ProfileManager>().CurrentProfile.Player.Nickname, out r);
            return r;
        } 

        set
        {
            var profile = GetManager<ProfileManager>().CurrentProfile;
            // Ranks are never stored for the default profile, so for it the getter keeps returning
            // null.
            if(profile.IsDefaultProfile)
            {
                Logger.Log("Trying to add competition ranks for the default profile");
                return;
            }
            
            mRanks[profile.Player.Nickname] = value;
            // Storing ranks clears a refresh request set through NeedsCompetitionRanks.
            mDirty = false;
        } 
    }
    
    bool mDirty;
    public bool NeedsCompetitionRanks
    { 
        get
        {
            // True when the current profile has no ranks or a refresh was requested.
            return CompetitionRanks == null || mDirty;
        } 

        set
        {
            mDirty = value;
        } 
    }
}
