/*
 * MonoBehaviour base for build post-processing steps. Subclasses override the step name and the
 * compatibility warning, collect messages in mErrors and call WriteErrorReport, which logs each
 * message and writes them all to a file.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Logger = Client.Logger;

[ObfuscatorSkipMonoBehaviour]
public class BuildPostProcessorBase : MonoBehaviour
{
    /// <summary>
    /// Must be assigned before WriteErrorReport, which reads Count; nothing in this class creates
    /// it.
    /// </summary>
    protected List<string> mErrors;

    // this warning tells the user of potential problems when using this configurator, e.g. compatibility issues
    public virtual string CompatibilityWarning
    {
        get
        {
            return "OK";
        }
    }
    
    public virtual string GetStepName()
    {
        return GetType().FullName + ".Do()";
    }

    public virtual string GetCompatibilityWarning(bool addToPlayerBuild = false)
    {
        // Returns the CompatibilityWarning property, which is "OK" unless a subclass overrides it.
        return CompatibilityWarning;
    }
    
    protected string ReadFile(string path)
    {
        return File.ReadAllText(path);
    }

    protected void WriteFile(string path, string content)
    {
        File.WriteAllText(path, content);
    }

    // generate log with errors
    protected void WriteErrorReport(string logCatFilter, string errorFilePath)
    {
        string log = "Errors for generation with " + logCatFilter + "\n";
        if (mErrors.Count == 0)
        {
            Logger.B(LogCat.BUILD, "There were no \"" + GetType().Name + "\"errors, good job :)", null);
        }
        else
        {
            foreach (string error in mErrors)
            {
                log += "\n" + error;
                Logger.a(LogCat.BUILD, error, null);
            }
        }
        
        // The report file is written even when there are no errors, and then holds only the header
        // line; File.WriteAllText replaces any existing file.
        WriteFile(errorFilePath, log);
    }
}
