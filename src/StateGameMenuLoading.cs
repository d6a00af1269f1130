using System;
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Client;

public class StateGameMenuLoading : StateLoading
{
  public Canvas CanvasHint;

  public Image ImageFlag;

  public Image ImageLoadingscreen;

  public Label LabelTrack;

  public Label LabelDescription;

  public Text TextHint;

  /// <summary>
  /// This field stores current config at enter event.
  /// </summary>
  protected XmlGameUserConfig UserConfig;

  /// <summary>
  /// This field stores seen loadings hints to not show them 2 times running.
  /// </summary>
  private List<HintEntry> loadingHints;

  /// <summary>
  /// A float to count the X seconds the hint is shown, after this time the hint changes.
  /// </summary>
  private float hintDurationTimer = 0.0f;

  /// <summary>
  /// An instance to get random loading hints.
  /// </summary>
  private System.Random rand = new System.Random();

  /// <summary>
  /// This field stores is the current track running parallel
  /// </summary>
  protected bool isParallelTrack;

  /// <summary>
  /// Value to store if this component is added or removed for updates.
  /// </summary>
  private bool readyStateActive = false;

  /// <summary>
  /// The duration after which a new hint is shown.
  /// </summary>
  public const float HINT_DURATION = 10.0f;

  public override void OnExit()
  {
    base.OnExit();
    AssetBundleManager.ReleaseUnusedAssets();
    this.readyStateActive = false;
  }

  /// <summary>
  /// Shows the loading user interface.
  /// </summary>
  protected override void ShowLoadingUi()
  {
    base.ShowLoadingUi();
    this.readyStateActive = true;
    this.hintDurationTimer = 0.0f;
    this.UserConfig = GetManager<UserConfigManager>().Config as XmlGameUserConfig;
    // Cached here because GetGameModeName reads it later; a parallel track overrides the
    // configured game mode name.
    this.isParallelTrack = (GetManager<GameArgumentsBase>().Edition as XmlGameEdition).IsParallelTrack(this.UserConfig.TrackName);

    // Show description
    string info = string.Empty;
    if (this.ImageLoadingscreen != null)
    {
      // Set new image
      var texture = this.LoadLoadingTexture(this.UserConfig.TrackName);
      if (texture != null)
        this.ImageLoadingscreen.Texture = texture;

      // Set track name
      this.LabelTrack.Text = this.UserConfig.TrackName.Localize();

      // Set description
      info = this.GetGameModeName() + ", ";

      // Set flag
      var edition = GetManager<GameArgumentsBase>().Edition;
      // The flag is only looked up when the edition knows the track; otherwise the loading texture
      // stays in the variable and may be reused as the flag.
      var track = edition.GetTrack(this.UserConfig.TrackName);
      if (track != null)
      {
        var country = edition.GetTrack(this.UserConfig.TrackName).Country;
        texture = AssetBundleManager.LoadAssetWithDependencies(this, "Gui/Textures/Avatar/Flag/" + country + ".png", true) as Texture2D;
      }

      // If neither the flag nor the loading texture could be loaded, the flag image keeps whatever
      // it showed before.
      if (texture != null)
        this.ImageFlag.Texture = texture;
    }

    // Show hint, if no player ready sound queued, this is needed in case of self quit
    if (!GetManager<ModeGameValidation>().hasPlayedReadySound)
    {
      this.ShowRandomHint();
    }

    // Show weather
    info += this.GetWeatherName(this.UserConfig.Weather);
    this.LabelDescription.Text = info;
  }

  /// <summary>
  /// Falls back to the given name when no track matches or the track has no Unity track name, so
  /// the asset path is never built from null.
  /// </summary>
  protected string ResolveTrackName(string trackName)
  {
    var track = GetManager<GameArgumentsBase>().Edition.GetTracks().Find(t => t.Name.Equals(trackName));
    var parm = trackName;
    if (track != null && !string.IsNullOrEmpty(track.UnityTrack))
      parm = track.UnityTrack;
    return parm;
  }

  /// <summary>
  /// Gets the weather name.
  /// </summary>
  private string GetWeatherName(int weatherId)
  {
    // The weatherId argument is not read; the switch uses the config value, and any value other
    // than ICE or SNOW shows SUN.
    switch (this.UserConfig.Weather)
    {
      case (int)Magic.Game.Common.User.Weather.ICE:
      return Magic.Game.Common.User.Weather.ICE.ToString().Localize();
      case (int)Magic.Game.Common.User.Weather.SNOW:
      return Magic.Game.Common.User.Weather.SNOW.ToString().Localize();
    }
    return Magic.Game.Common.User.Weather.SUN.ToString().Localize();
  }

  /// <summary>
  /// Get a respective Image object for given track name
  /// </summary>
  /// <param name="trackName">Name of the track</param>
  /// <returns>Returns the Image object. Returns null if no object available</returns>
  protected virtual Texture2D LoadLoadingTexture(string trackName)
  {
    // No separator is added between "Loading" and the resolved name, so asset file names must
    // follow that joined form.
    return AssetBundleManager.LoadAssetWithDependencies(this, "Gui/Textures/Loading" + this.ResolveTrackName(trackName) + ".jpg", true) as Texture2D;
  }

  /// <summary>
  /// Raises the update event.
  /// </summary>
  public override void UpdateOrdered()
  {
    base.UpdateOrdered();

    if (this.readyStateActive)
    {
      this.hintDurationTimer += Time.deltaTime;
      // The timer is reset to zero rather than reduced, so a long frame does not shorten the next
      // hint's time on screen.
      if (this.hintDurationTimer >= HINT_DURATION)
      {
        this.hintDurationTimer = 0;
        // Picks a random remaining hint; once every hint has been shown and removed, ShowHint
        // returns and the last text stays on screen.
        this.ShowHint();
      }
    }
  }

  protected virtual string FormatHint(string hint)
  {
    return hint;
  }

  private string GetApproximateDateString(DateTime dateTime)
  {
    var language = GetManager<UserConfigManager>().Config.Language;
    var editionCodeName = GetManager<GameArgumentsBase>().Edition.Culture;
    var culture = LocaleUtility.CreateCulture(editionCodeName, language);
    return dateTime.ToString("g", culture);
  }

  /// <summary>
  /// Shows a random hint from loading hints.
  /// </summary>
  private void ShowRandomHint()
  {
    if (this.TextHint == null)
    {
      return;
    }

    var randomHintIndex = -1;

    // The list is rebuilt on every entry, so hints removed while showing come back on the next
    // loading screen.
    this.loadingHints = new List<HintEntry>();

    string seenHintKey = this.UserConfig.LastLoadingHint;

    var track = GetManager<StateGameMenuTrackSelection>().GetCurrentTrack();
    var selectedTournamentTrack = GetManager<StateGameMenuTrackSelection>().SelectedTrack;
    // The pattern matches keys like "<TextHint name>.<digits>"; the key shown last time is skipped
    // so the same hint never appears twice in a row.
    var data = Localizer.FindByPattern("^" + this.TextHint.Name + ".\\d+");

    foreach (var item in data)
    {
      if (seenHintKey == item.Key)
      {
        continue;
      }

      var loadingHint = new HintEntry(item, false);

      if (track != null)
      {
        loadingHint.Text = loadingHint.Text.Replace("%tournamenttrack%", track.TrackName().Localize());
      }

      this.loadingHints.Add(loadingHint);
    }

    data = Localizer.FindByPattern("^StateLoading." + this.UserConfig.GameMode + "." + this.UserConfig.RaceType);

    foreach (var item in data)
    {
      if (seenHintKey == item.Key)
      {
        continue;
      }

      // Mode hints are flagged as seen so that showing one records its key in SeenLoadingHints.
      var loadingHint = new HintEntry(item, true);

      var isAddingItem = true;
      var lastIndexOfDot = loadingHint.localizationKey.LastIndexOf(".");
      // Takes the text after the last dot, e.g. "StateLoading.Race.Time.Bonus" gives "Bonus".
      var finalTag = loadingHint.localizationKey.Substring(lastIndexOfDot + 1, loadingHint.localizationKey.Length - lastIndexOfDot - 1);

      // In a tournament, "Bonus" hints are dropped and the threshold is filled in; outside one,
      // "NonBonus" hints are dropped.
      if (selectedTournamentTrack != null && selectedTournamentTrack.TournamentEntry != null)
      {
        if (finalTag.Equals("Bonus"))
        {
          isAddingItem = false;
        }

        var ts = selectedTournamentTrack.TournamentEntry.QualificationThreshold;
        // Despite its name, msecs holds seconds: 83456 ms gives 83.456, then 1 minute and 23.456,
        // shown as "1:23.456".
        var msecs = ts / 1000.0f;

        var mins = (int)(msecs / 60.0f);
        msecs -= mins * 60;

        var timeThreshold = mins + ":" + msecs.ToString("00.000");

        loadingHint.Text = loadingHint.Text.Replace("%time%", timeThreshold);
      }
      else if (finalTag.Equals("NonBonus"))
      {
        isAddingItem = false;
      }
      
      if (isAddingItem)
      {
        this.loadingHints.Add(loadingHint);
        var seenItem = this.UserConfig.SeenLoadingHints.Contains(item.Key);
        if (!seenItem)
        {
          // The last unseen mode hint added wins, so a never-seen mode hint is shown first instead
          // of a random one.
          randomHintIndex = this.loadingHints.Count - 1;
        }
      }
    }

    data = Localizer.FindByPattern(@"StateLoading.TournamentHint." + this.UserConfig.GameMode);

    // Tournament hints are only added when the current track has a tournament entry, because they
    // need its name and start date.
    if (track != null && track.TournamentEntry != null)
    {
      foreach (var item in data)
      {
        if (seenHintKey == item.Key)
        {
          continue;
        }

        var loadingHint = new HintEntry(item, false);
        loadingHint.Text = loadingHint.Text.Replace("%track%", track.TrackName().Localize());
        loadingHint.Text = loadingHint.Text.Replace("%date%", this.GetApproximateDateString(track.TournamentEntry.LocalStartDate));

        this.loadingHints.Add(loadingHint);
      }
    }

    this.ShowHint(randomHintIndex);
  }

  /// <summary>
  /// Shows a hint by given index.
  /// </summary>
  /// <param name="index">Index of the hint in hint list.</param>
  private void ShowHint(int index = -1)
  {
    if (this.loadingHints == null || this.loadingHints.Count == 0)
    {
      return;
    }

    if (index < 0)
    {
      // The upper bound of Next is exclusive, so the index always falls inside the list.
      index = this.rand.Next(0, this.loadingHints.Count);
    }

    var loadinghint = this.loadingHints[index];
    if (loadinghint.seen)
    {
      if (!this.UserConfig.SeenLoadingHints.Contains(loadinghint.localizationKey))
      {
        this.UserConfig.SeenLoadingHints.Add(loadinghint.localizationKey);
      }
    }

    this.TextHint.Text = this.FormatHint(loadinghint.Text);
    // Stored so the next ShowRandomHint skips this key and does not repeat it at once.
    this.UserConfig.LastLoadingHint = this.loadingHints[index].localizationKey;

    // Remove hint from showable hints
    this.loadingHints.RemoveAt(index);
  }

  /// <summary>
  /// Gets user defined game mode name.
  /// </summary>
  private string GetGameModeName()
  {
    if (this.isParallelTrack)
    {
      return "StateMenuModeSelection.ModeParallel".Localize();
    }
    // The key is built from the configured mode, e.g. "StateMenuModeSelection.<GameMode>".
    return ("StateMenuModeSelection." + this.UserConfig.GameMode).Localize();
  }

  private struct HintEntry
  {
    public HintEntry(KeyValuePair<string, string> item, bool seen)
    {
      this.localizationKey = item.Key;
      this.Text = item.Value;
      this.seen = seen;
    }

    public bool seen;
    public string Text;
    public string localizationKey;
  }
}
