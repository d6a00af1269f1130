/*
 * On entering the state, picks the startup edition and then invokes mOnStartCoroutine. In the
 * editor a configured override wins when its toggle is on and its name is non-empty. Otherwise the
 * first registered edition is used, and with none registered SetEdition receives an empty string.
 */
using System.Xml.Serialization;
using UnityEngine;
using BuildConfiguration;

public class StateGameEditionChooserBase : State
{
  public override void Enter()
  {
    base.Enter();
    ApplyStartupEdition();
    this.mOnStartCoroutine();
  }

  public void ApplyStartupEdition()
  {
    string longName = string.Empty;

    if (UnityEngine.Application.isEditor)
    {
      XmlProjectSectionGame section = Config.GetSection<XmlProjectSectionGame>();
      if (section != null && section.BsToggleOverrideEdition && !string.IsNullOrEmpty(section.BsStartupEdition))
      {
        longName = section.BsStartupEdition;
      }
    }

    string[] editions = ((XmlGameSettings)GetArguments<GameArgumentsBase>().GameSettings).Editions;

    // if we have not chosen an edition but there are editions registered we choose the first one
    if (string.IsNullOrEmpty(longName) && editions != null && editions.Length > 0)
    {
      longName = editions[ 0 ];
    }

    GetArguments<GameArgumentsBase>().SetEdition(longName);
  }
}
