/*
 * Returns to the menu unless StateLoading.au() is true, releasing unused assets and collecting
 * garbage before GotoModeMenuAction runs.
 */
using System;

public class ModePlay : State
{
    public Action GotoModeMenuAction;

    public virtual void ReturnToMenu()
    {
        if (!ar<StateLoading>().au())
        {
            aK<StateLoading>();

            AssetBundleManager.ReleaseUnusedAssets();
            GC.Collect();

            GotoModeMenuAction();
        }
    }
}
