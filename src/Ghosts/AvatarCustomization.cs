/*
 * Holds the chosen avatar features as ints plus two dress colors, indexed by
 * CustomAvatar.FeatureId through GetFeature and SetFeature, which the XML constructor, CopyFrom
 * and ToString all loop over. For protobuf, the colors travel as three-float arrays filled in
 * OnSerializing and turned back into Colors in OnDeserialized, with the arrays cleared after both
 * steps. UpdateJersey derives the Jersey value from the world leader standings.
 */
using System;
using System.Linq;
using UnityEngine;
using Magic.Game.Common.Profile;

namespace Ghosts
{
  [ProtoBuf.ProtoContract]
  public class AvatarCustomization : App.Ui.TimeOffset
  {
    /// <summary>
    /// Feature loops start at Dress and stop before the int value 16, so every FeatureId in that
    /// range must be handled by both GetFeature and SetFeature, or they throw
    /// NotImplementedException.
    /// </summary>
    private const int FeatureCount = 16;

    [ProtoBuf.ProtoMember(4)]
    public int Dress;
    /// <summary>
    /// The colors carry no ProtoMember; they are serialized only through the float arrays below.
    /// </summary>
    public Color DressColor1;
    public Color DressColor2;
    [ProtoBuf.ProtoMember(6)]
    public int PlayerModel;
    [ProtoBuf.ProtoMember(5)]
    public int Ski;
    /// <summary>
    /// Each array holds r, g and b only; alpha is not saved and comes back as 1 from the
    /// three-argument Color constructor.
    /// </summary>
    [ProtoBuf.ProtoMember(2)]
    private float[] dressColor1Values;
    [ProtoBuf.ProtoMember(3)]
    private float[] dressColor2Values;
    [ProtoBuf.ProtoMember(7)]
    public int Helmet;
    [ProtoBuf.ProtoMember(8)]
    public int Gloves;
    [ProtoBuf.ProtoMember(9)]
    public int StartingNumber;
    [ProtoBuf.ProtoMember(10)]
    public int Boots;
    [ProtoBuf.ProtoMember(11)]
    public int Bindings;
    [ProtoBuf.ProtoMember(12)]
    public int SkinTone;
    [ProtoBuf.ProtoMember(13)]
    public int Jersey;
    [ProtoBuf.ProtoMember(14)]
    public int SkiDesign;
    [ProtoBuf.ProtoMember(15)]
    public int SkiSticksBindings;
    [ProtoBuf.ProtoMember(16)]
    public int Goggles;
    [ProtoBuf.ProtoMember(17)]
    public int Flag;

    public AvatarCustomization() {
    }

    /// <summary>
    /// Reads each feature from the key equal to its FeatureId name; a missing key leaves the field
    /// at its default.
    /// </summary>
    public AvatarCustomization(XmlDictionary<string> data) {
      for (CustomAvatar.FeatureId id = CustomAvatar.FeatureId.Dress; (int)id < FeatureCount; ++id)
      {
        string str;
        switch (id)
        {
          case CustomAvatar.FeatureId.DressColor1:
          case CustomAvatar.FeatureId.DressColor2:
            if (!data.TryGetValue(id.ToString(), out str))
            break;
            try
            {
              // A color string that ColorFromString rejects with FormatException or
              // OverflowException is ignored, leaving the default color.
              SetFeature(id, (object) XmlProfile.ColorFromString(str));
              break;
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
            break;
          default:
            if (data.TryGetValue(id.ToString(), out str))
            {
              int result = 0;
              // The TryParse result is not checked, so a non-numeric value sets the feature to 0.
              int.TryParse(str, out result);
              SetFeature(id, (object) result);
            }
            break;
        }
      }
    }

    public AvatarCustomization(AvatarCustomization other) {
      CopyFrom(other);
    }

    /// <summary>
    /// Copies feature by feature through the boxed getter and setter, so other must be non-null and
    /// each value passes SetFeature's type check.
    /// </summary>
    public void CopyFrom(AvatarCustomization other) {
      for (CustomAvatar.FeatureId featureId = CustomAvatar.FeatureId.Dress; (int)featureId < FeatureCount; ++featureId)
        SetFeature(featureId, other.GetFeature(featureId));
    }

[System.Runtime.Serialization.OnDeserialized]
    private void OnDeserialized() {
      // Both arrays must be present with at least three elements, as OnSerializing writes them.
      DressColor1 = new Color(dressColor1Values[0], dressColor1Values[1], dressColor1Values[2]);
      DressColor2 = new Color(dressColor2Values[0], dressColor2Values[1], dressColor2Values[2]);
      dressColor2Values = null;
      dressColor1Values = null;
    }

[System.Runtime.Serialization.OnSerialized]
    private void OnSerialized() {
      // Clearing the arrays after writing keeps them from lingering between serializations.
      dressColor1Values = null;
      dressColor2Values = null;
    }

[System.Runtime.Serialization.OnSerializing]
    private void OnSerializing() {
      // Fresh arrays snapshot the current colors just before each write.
      dressColor1Values = new float[3];
      dressColor2Values = new float[3];
      dressColor1Values[0] = DressColor1.r;
      dressColor1Values[1] = DressColor1.g;
      dressColor1Values[2] = DressColor1.b;
      dressColor2Values[0] = DressColor2.r;
      dressColor2Values[1] = DressColor2.g;
      dressColor2Values[2] = DressColor2.b;
    }

    /// <summary>
    /// Sets Jersey from the world leaders and returns true only when its value changed. With no
    /// data it falls back to None. A match in the chasing pack wins over a leader match, since it
    /// is checked second. For example, a Jersey of 1 (Leader) whose name now appears only in the
    /// chasing pack becomes 2, and the method returns true.
    /// </summary>
    public bool UpdateJersey(string displayName, StateWorldLeaders worldLeaders = null) {
      if (worldLeaders == null)
        worldLeaders = State.ar<StateWorldLeaders>();
      JerseyState jersey = JerseyState.None;
      if (worldLeaders != null && worldLeaders.HasData) {
        // A leader without a name returns false and leaves Jersey unchanged.
        if (worldLeaders.Leader.asm == null)
          return false;
        if (worldLeaders.Leader.asm.Equals(displayName, StringComparison.CurrentCultureIgnoreCase))
          jersey = JerseyState.Leader;
        if (worldLeaders.ChasingPack.Count > 0) {
          var chaser = Enumerable.FirstOrDefault<Data.Models.WorldLeadersCommand.ChasingPackEntry>(worldLeaders.ChasingPack, (k =>
          {
            return k.asm.Equals(displayName, StringComparison.CurrentCultureIgnoreCase);
          }));
          if (chaser != null)
            jersey = JerseyState.Chasing;
        }
      }
      if (this.Jersey != (int) jersey) {
        Jersey = (int) jersey;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Ints come back boxed, and colors as boxed Color values; callers must cast to the matching
    /// type.
    /// </summary>
    public object GetFeature(CustomAvatar.FeatureId id) {
      switch (id) {
      case CustomAvatar.FeatureId.Bindings:
        return Bindings;
      case CustomAvatar.FeatureId.Boots:
        return Boots;
      case CustomAvatar.FeatureId.Dress:
        return Dress;
      case CustomAvatar.FeatureId.DressColor1:
        return DressColor1;
      case CustomAvatar.FeatureId.DressColor2:
        return DressColor2;
      case CustomAvatar.FeatureId.Gloves:
        return Gloves;
      case CustomAvatar.FeatureId.Helmet:
        return Helmet;
      case CustomAvatar.FeatureId.Jersey:
        return Jersey;
      case CustomAvatar.FeatureId.PlayerModel:
        return PlayerModel;
      case CustomAvatar.FeatureId.Ski:
        return Ski;
      case CustomAvatar.FeatureId.SkinTone:
        return SkinTone;
      case CustomAvatar.FeatureId.StartingNumber:
        return StartingNumber;
      case CustomAvatar.FeatureId.Flag:
        return Flag;
      case CustomAvatar.FeatureId.SkiDesign:
        return SkiDesign;
      case CustomAvatar.FeatureId.SkiSticksBindings:
        return SkiSticksBindings;
      case CustomAvatar.FeatureId.Goggles:
        return Goggles;
      default:
        throw new NotImplementedException("get " + id.ToString() + " is not handled");
      }
    }

    /// <summary>
    /// The value's runtime type must match the field exactly: a boxed int for int features and a
    /// Color for the two colors. For instance, a boxed long or short for Ski falls through to the
    /// FormatException at the end.
    /// </summary>
    public void SetFeature(CustomAvatar.FeatureId featureId, object value) {
      switch (featureId)
      {
        case CustomAvatar.FeatureId.Bindings:
        if (value is int)
        {
          Bindings = (int) value;
          return;
        }
        break;
      case CustomAvatar.FeatureId.Boots:
        if (value is int)
        {
          Boots = (int) value;
          return;
        }
        break;
      case CustomAvatar.FeatureId.Dress:
        if (value is int)
        {
          Dress = (int) value;
          return;
        }
        break;
      case CustomAvatar.FeatureId.DressColor1:
        if (value is Color)
        {
          DressColor1 = (Color) value;
          return;
        }
        break;
      case CustomAvatar.FeatureId.DressColor2:
        if (value is Color)
        {
          DressColor2 = (Color) value;
          return;
        }
        break;
      case CustomAvatar.FeatureId.Gloves:
        if (value is int)
        {
          Gloves = (int) value;
          return;
        }
        break;
      case CustomAvatar.FeatureId.Helmet:
        if (value is int)
        {
          Helmet = (int) value;
          return;
        }
        break;
      case CustomAvatar.FeatureId.Jersey:
        if (value is int)
        {
          Jersey = (int) value;
          return;
        }
        break;
      case CustomAvatar.FeatureId.PlayerModel:
        if (value is int)
        {
          PlayerModel = (int) value;
          return;
        }
        break;
      case CustomAvatar.FeatureId.Ski:
        if (value is int)
        {
          Ski = (int) value;
          return;
        }
        break;
      case CustomAvatar.FeatureId.SkinTone:
        if (value is int)
        {
          SkinTone = (int) value;
          return;
        }
        break;
      case CustomAvatar.FeatureId.StartingNumber:
        if (value is int)
        {
          StartingNumber = (int) value;
          return;
        }
        break;
      case CustomAvatar.FeatureId.Flag:
                if(value is int){
                  Flag = (int)value;
                  return;
                }
        break;
      case CustomAvatar.FeatureId.SkiDesign:
                if(value is int){
                  SkiDesign = (int)value;
                  return;
                }
        break;
      case CustomAvatar.FeatureId.SkiSticksBindings:
        if (value is int)
        {
          SkiSticksBindings = (int) value;
          return;
        }
        break;
      case CustomAvatar.FeatureId.Goggles:
        if (value is int)
        {
          Goggles = (int) value;
          return;
        }
        break;
      default:
        // An id outside the handled cases throws before any type check.
        throw new NotImplementedException("set " + featureId.ToString() + " is not handled");
      }
      throw new FormatException(featureId.ToString() + " does not handle " + value.GetType());
    }

    /// <summary>
    /// Builds "Name=value|" for each feature in FeatureId order, starting with "Dress=...|", and
    /// keeps the trailing separator.
    /// </summary>
    public override string ToString() {
      var ans = string.Empty;
      for (CustomAvatar.FeatureId id = CustomAvatar.FeatureId.Dress; (int)id < FeatureCount; ++id)
      {
        ans += ((id.ToString() + "=") + GetFeature(id) + "|");
      }
      return ans;
    }

    public enum ColorSlot
    {
      Primary = 0,
      Secondary = 1
    }

    /// <summary>
    /// Declaration order gives None 0, Leader 1 and Chasing 2, the ints stored in Jersey.
    /// </summary>
    public enum JerseyState {
      None,
      Leader,
      Chasing,
    }
  }
}
