/*
 * Keeps pending bundle requests, each a name with a callback, and drives them through the DLC
 * manager. On entry, on each ordered update, on refresh and on each new request, it looks up every
 * entry's load state. Unloaded or failed bundles are started again, loading ones are left alone,
 * and for a loaded bundle the callback runs. A callback returning true finishes its entry, which
 * is then removed; returning false keeps it, so the callback runs again on the next pass. Nothing
 * happens until the manager reports Ready.
 */
using Client;
using System;
using System.Collections.Generic;
using System.Linq;

public class StateGameLoadDlcs : State
{
    private class DlcEntry
    {
        public string Name;
        public DlcFeedbackCallback Callback;
        public bool IsFinished;

        /// <summary>
        /// Delegate equality compares target and method, so the same method on another object
        /// counts as a separate request.
        /// </summary>
        public bool Matches(string bundleName, DlcFeedbackCallback del)
        {
            return this.Name.Equals(bundleName) && this.Callback == del;
        }
    }

    public delegate bool DlcFeedbackCallback(string bundleName);

    private readonly List<DlcEntry> m_DelegateFeedbacks = new List<DlcEntry>();

    public override void OnEnter()
    {
        base.OnEnter();
        DlcCall();
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
        DlcCall();
    }

    public void RequestDlc(string bundleName, DlcFeedbackCallback completeDelegate)
    {
        var newDelegate = new DlcEntry()
        {
            Name = bundleName,
            Callback = completeDelegate,
        };

        // An empty name or null callback is ignored, and an identical name and callback pair is
        // stored only once.
        if (!String.IsNullOrEmpty(newDelegate.Name) && newDelegate.Callback != null)
        {
            if (!m_DelegateFeedbacks.Any(h => h.Matches(newDelegate.Name, newDelegate.Callback)))
            {
                m_DelegateFeedbacks.Add(new DlcEntry()
                    {
                        Name = newDelegate.Name,
                        Callback = newDelegate.Callback
                    });
            }
        }

        DlcCall();
    }

    /// <summary>
    /// Only entries with this bundle name are processed.
    /// </summary>
    protected override void OnDlcNameChanged(string bundleName)
    {
        DlcCall(bundleName);
    }

    protected override void OnRefresh(string bundleName)
    {
        DlcCall();
    }

    private void DlcCall(string callForaSpecificBundle = null)
    {
        if (!Magic_Application.DlcManager.Ready)
        {
            Logger.A(LogCat.DLC, "DLC manager is not ready yet...");
            return;
        }

        if (this.m_DelegateFeedbacks.Count == 0)
            return;

        Magic_Application.DlcManager.LoadState bundleState;

        IEnumerable<DlcEntry> itemsToIterate;
        if (!String.IsNullOrEmpty(callForaSpecificBundle))
        {
            var imIn = this.m_DelegateFeedbacks.Where(l => l.Name.Equals(callForaSpecificBundle));
            itemsToIterate = imIn;
        }
        else
        {
            itemsToIterate = this.m_DelegateFeedbacks;
        }

        foreach (var feedbackReceiver in itemsToIterate)
        {
            // If the manager has no entry for the name, bundleState keeps the enum's default value
            // and is handled as that state.
            Magic_Application.DlcManager.LoadedDlcs.TryGetValue(feedbackReceiver.Name, out bundleState);
            switch (bundleState)
            {
                case Magic_Application.DlcManager.LoadState.Unloaded:
                    Logger.A(LogCat.DLC, "Starting the download of '" + feedbackReceiver.Name + "'");
                    LoadDlcBundle(feedbackReceiver.Name);
                    break;

                case Magic_Application.DlcManager.LoadState.Loading:
                    Logger.A(LogCat.DLC, "Still downloading '" + feedbackReceiver.Name + "'...");
                    break;

                case Magic_Application.DlcManager.LoadState.Failed:
                    Logger.A(LogCat.DLC, "Re-downloading '" + feedbackReceiver.Name + "'");
                    LoadDlcBundle(feedbackReceiver.Name);
                    break;

                case Magic_Application.DlcManager.LoadState.Loaded:
                    Logger.A(LogCat.DLC, "DLC '" + feedbackReceiver.Name + "' downloaded, triggering feedback delegate");

                    if (feedbackReceiver.Callback(feedbackReceiver.Name))
                    {
                        feedbackReceiver.IsFinished = true;
                    }

                    break;

                // Any load state not listed above throws, so a new state has to be handled here.
                default:
                    throw new NotImplementedException("Unhandled DlcManager.EBundleState: " + bundleState);
            }
        }

        // Removal waits until after the loop, since the list cannot change while it is enumerated;
        // for the same reason a callback must not add a new request during this pass.
        this.m_DelegateFeedbacks.RemoveAll(h => h.IsFinished);
    }
}
