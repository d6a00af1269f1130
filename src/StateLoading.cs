using System;
using UnityEngine;

using System.Text;

using Magic.Framework.Misc;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

using StringBuilder = System.Text.StringBuilder;
using Constants = Magic.Game.Common.Constants;

/// <summary>
/// Shows loading progress until loading reaches FINISHED, then removes itself or its parent,
/// depending on RemoveParent.
/// </summary>
public partial class StateLoading : State
{
    public Action FallbackAction;
    public State FallbackState;

    //ButtonCancelLoading
    public Button ButtonCancelLoading;
    public Magic.Gui.Unity.Controls.Canvas CanvasCancelLoading;

    //Background
    //*background*
    public Image ImageBackground;
    //*loading*
    public Image ImageLoading;

    public Label LabelPercentage;

    public Label LabelTitel;

    public bool CanCancelDownload;

    public bool PreLoadingInProgress;

    public bool RemoveParent;

    private static string loadingTitle;
    private static string preparingTitle;
    private bool loadingFailed;

    public bool LoadingFailed
    {
        get
        {
            return loadingFailed;
        }
    }

    #region State-methods
    public override void OnExit()
    {
        FallbackState = null;
        FallbackAction = null;

        StopNetwork();

        // The titles are static, so they are cleared to force fresh localization on the next show.
        loadingTitle = string.Empty;
        preparingTitle = string.Empty;

        // The next loading screen builds its layout anew when shown (ShowLoadingUi).
        RootControl = null;

        base.OnExit();
    }

    public override void OnEnter()
    {
        base.OnEnter();

        d(true);
        IsModal = false;
        // By default the parent is removed when loading ends. Callers that want a FallbackState on
        // error must clear this flag after entering.
        RemoveParent = true;

        loadingFailed = false;

        E(true);

        ShowLoadingUi();

        CanCancelDownload = true;
    }

    public override void OnMessage(object message, ref bool handled)
    {
        base.OnMessage(message, ref handled);

        if (message is Client.LoadErrorReport)
        {
            //when a post action failed, the loading state needs to be re-inited
            loadingFailed = true;

            // The fallback action is copied first, because switching to FallbackState may run
            // OnExit, which clears the field.
            Action tmpFA = FallbackAction;

            if (FallbackState != null && !RemoveParent)
            {
                a(FallbackState);
            }
            else
            {
                ControlNode.aR().A(WaitForEnabled, RootNode.LatestTimestampToUpdate);
            }

            if (tmpFA != null)
            {
                tmpFA();
            }
        }
    }

    public override void CanClose(ref bool canClose)
    {
        canClose = true;

        // Closing while the cancel button is visible and active also cancels the download.
        if (CanvasCancelLoading != null && CanvasCancelLoading.Visible
            && ButtonCancelLoading != null && ButtonCancelLoading.Visible
            && ButtonCancelLoading.IsEnabled)
        {
            CancelDownload();
        }
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        // After a load error, progress and phase handling stop until the state is entered again.
        if (loadingFailed)
        {
            return;
        }

        //finished ? activate new state : update Loading-images.
        if (!PreLoadingInProgress)
        {
            switch (ControlNode.aR().af())
            {
                case LoadingPhase.BUNDLES:
                    //Loading bundles
                    //nothing to do here, Loading-image is updated every frame by 'UpdateOrdered'.
                    break;
                case LoadingPhase.POSTACTIONS:
                    //Request finished, 
                    //switch to next state

                    //assert:
                    if (RootControl == null)
                    {
                        ShowLoadingUi();
                        StopNetwork();
                    }

                    break;
                case LoadingPhase.FINISHED:

                    //remove Loading state
                    if (RemoveParent)
                    {
                        Parent.b();
                    }
                    else
                    {
                        b();
                    }
                    break;

                default:
                    Client.Logger.ReportUnexpected();
                    break;
            }
        }

        if (RootControl != null)
        {
            RefreshProgress();
        }
    }
    #endregion

    protected virtual void OnRootLoaded()
    {
        RefreshProgress();
    }

    /// <summary>
    /// Builds the loading layout once the state is shown and no layout exists yet.
    /// </summary>
    protected virtual void ShowLoadingUi()
    {
        if (!au() || RootControl != null)
        {
            return;
        }

        A(GuiReader.A(this, "StateLoading") as Client.GuiLayout);

        if (RootControl != null)
        {
            RootControl.LayoutChanged = OnRootLoaded;
            RootControl.PerformLayout();
        }

        ButtonCancelLoading.OnAction = OnCancelLoadingClicked;

        E(false);

        IsModal = true;

        RefreshProgress();
    }

    private void CancelDownload()
    {
        if (CanCancelDownload)
        {
            ControlNode.aez.at();
        }
    }

    /// <summary>
    /// Waits until all children of this state have execute their onenable - routine.
    /// </summary>
    private void WaitForEnabled(ControlNode node)
    {
        // Children that are not states keep being polled. Once a state child is late-enabled the
        // loading state is closed; until then polling continues.
        var state = node as State;

        if (state == null)
        {
            //wait until Enable-routine returned because next State's render-routine relies on it !
            node.A(WaitForEnabled, RootNode.LatestTimestampToUpdate);
            return;
        }

        if (state.IsLateEnabled)
        {
            b();
            return;
        }

        //wait until Enable-routine returned because next State's render-routine relies on it !
        node.A(WaitForEnabled, RootNode.LatestTimestampToUpdate);
    }

    /// <summary>
    /// Prints the loading bar based on the assetbundle manager loading data.
    /// </summary>
    protected virtual void RefreshProgress()
    {
        //Loading-message
        if (string.IsNullOrEmpty(loadingTitle))
        {
            loadingTitle = Client.Localizer.C(LabelTitel.TextKey);
        }

        if (string.IsNullOrEmpty(preparingTitle))
        {
            preparingTitle = Client.Localizer.C(LabelTitel.TextKey + ".Preparing");
        }

        // Cycles 0 to 3 trailing dots once per second. For example, at time 7.4 there are 3 dots.
        int numberOfDots = Mathf.FloorToInt(Time.time) % 4;
        string title = ControlNode.aR().af() == LoadingPhase.POSTACTIONS ? preparingTitle : loadingTitle;
        LabelTitel.A(title.PadRight(numberOfDots + title.Length, '.'));

        if (PreLoadingInProgress)
        {
            ImageLoading.Visible = false;
            return;
        }

        //Loading-Bar
        int loadedBytes;
        int totalDownloadSize;
        int loadedBytesNotDownloading;
        int totalSizeNotDownloading;
        ar<AssetBundleManager>().GetLoadingStatistics(out loadedBytes, out totalDownloadSize, out loadedBytesNotDownloading, out totalSizeNotDownloading);

        // Standalone builds never show download progress.
        bool isDownloading = totalDownloadSize > 0 && loadedBytes < totalDownloadSize && Client.Logger.GetPlatform() != MagicPlatform.STANDALONE;

        // Download progress uses the loaded bytes over the total. For example, 300 of 1000 gives
        // 0.3. With nothing to load the bar is full.
        float progressValue = isDownloading
            ? Mathf.Clamp01((float)loadedBytes / (float)totalDownloadSize)
            : (totalSizeNotDownloading > 0 ? Mathf.Clamp01((float)loadedBytesNotDownloading / (float)totalSizeNotDownloading) : 1);

        LabelPercentage.Visible = isDownloading;
        CanvasCancelLoading.Visible = CanCancelDownload && isDownloading && Client.Logger.GetPlatform() == MagicPlatform.MOBILE;

        LabelPercentage.A(isDownloading ? StateInitBackground.a(loadedBytes, totalDownloadSize) : string.Empty);

        // The bar width is the background width scaled by the progress.
        ImageLoading.b(ImageBackground.LocalRect.width * progressValue);
        // On mobile, during a download, the percentage label and cancel button are shown and the
        // bar is hidden.
        ImageLoading.Visible = (!isDownloading || Client.Logger.GetPlatform() != MagicPlatform.MOBILE) && ImageLoading.LocalRect.width > 0;
    }

    #region Button-functions

    private void OnCancelLoadingClicked(Button button)
    {
        CancelDownload();
    }
    #endregion
}
