/*
 * Counts distinct avatar customizations finished with. At race end the customization's ToString()
 * text is encoded as UTF-8 and then Base64 to form a key, which is stored once. GetValue is the
 * number of stored keys.
 */
using System;
using System.Text;
using Controls;
using Ghosts;

public class AchievementTriFabulous : AchievementTri 
{
    public AchievementTriFabulous() 
    {
    }

    public override void Apply(Cl raceEnd)
    {
        base.Apply(raceEnd);
        
        AvatarCustomization customization = (object)skier.qt.awo as AvatarCustomization;
        
        string key = customization.ToString();
        key = Convert.ToBase64String(Encoding.UTF8.GetBytes(key));
        
        int count = manager.GetValueByName(id, key);
        
        // A customization that was already seen returns early, so finishing with it again adds
        // nothing.
        if(count > 0)
        {
            return;
        }
        
        manager.GetStoredValueByKey(id, new System.Collections.Generic.KeyValuePair<string, int>(key, 1));

        if(this.UpdateStage())
        {
            this.Trigger();
        }
    }
    
    public override int GetValue()
    {
        return manager.GetStoredStrings(id).Count;
    }
}
