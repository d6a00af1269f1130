using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Logger = Client.Logger;

[ExecuteInEditMode]
public class BuildPostProcessor : BuildPostProcessorBase
{
    // -------------------------------------------------------- Members

    private List<BuildPostProcessorBase> mProcessors;


    // -------------------------------------------------------- Functions

    // Awake is called when an instance is being loaded
    public void Awake()
    {
    }

    // This function is called when the script is loaded or a value is changed in the
    // inspector (Called in the editor only).
    public void OnValidate()
    {
    }

    void DoTheSteps()
    {
        // Steps are only logged in the editor; in a player the method logs and returns without
        // touching mProcessors.
        if (!Application.isEditor)
        {
            Logger.LogWarning(LogCat.BUILD, "This should have not happened, that BuildPostProcessor.DoTheSteps() was called from a non-editor player!", null);
            return;
        }
        
        // mProcessors is never assigned in this class, so it must be filled before this loop or it
        // throws.
        foreach (BuildPostProcessorBase step in mProcessors)
        {
            Logger.B(LogCat.BUILD, step.GetType().FullName  + ":" + step.GetCompatibilityWarning(false), null);
        }
    }
}
