/*
 * Writes every message to a per-run text file and, in debug builds, also echoes it to the Unity
 * console. The static LogMessage goes through the single Instance set in Init. Init creates the
 * log folder under the user's Documents folder and opens a timestamped file, and OnDestroy closes
 * its writer. In debug builds warnings and errors always reach the console, while other channels
 * appear there only if they are listed in consoleEnabledLogCategories.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

public class LogService : GameService {
    private const string LogExtension = ".txt";

    private List<ELogChannel> consoleEnabledLogCategories;


    /// <summary>
    /// The list is filled in the constructor rather than in Init, so it already exists before the
    /// service is initialized.
    /// </summary>
    public LogService() {
        consoleEnabledLogCategories = new List<ELogChannel>();
        consoleEnabledLogCategories.Add(ELogChannel.Error);
        consoleEnabledLogCategories.Add(ELogChannel.Warning);
        consoleEnabledLogCategories.Add(ELogChannel.General);
    }

    #region Static

    public static LogService Instance { get; private set; }

    /// <summary>
    /// Messages sent while Instance is null are dropped without any output.
    /// </summary>
    public static void LogMessage(ELogChannel channel, string message) {
        // Can't call this during de-init
        if (Instance != null) {
            Instance.Log(channel, message);
        }
    }

    #endregion   // Static

    #region Private Data
    
    private string LogDirectory;

    private System.IO.TextWriter LogWriter;

    #endregion


    #region Service Functions

    // Service Initialization
    protected override void Init() {
        base.Init();
        if (Instance != null) {
            LogMessage(ELogChannel.Error, "Should never have multiple instances of type: " + this.ToString());
        }
        Instance = this;

        // Create log directory if it doesn't exist
        LogDirectory = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "Thor");
        LogDirectory = System.IO.Path.Combine(LogDirectory, "Logs");
        if (!System.IO.Directory.Exists(LogDirectory)) {
            System.IO.Directory.CreateDirectory(LogDirectory);
        }

        // The timestamp has one-second resolution, so two runs started in the same second get the
        // same name, and the existing file is deleted and replaced.
        string fileName = System.IO.Path.Combine(LogDirectory,"log_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + LogExtension);

        if (System.IO.File.Exists(fileName)) {
            System.IO.File.Delete(fileName);
        }

        LogWriter = new System.IO.StreamWriter(fileName);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if(LogWriter != null)
        {
            LogWriter.Close();
        }
    }

    #endregion

    #region Log Functions

    /// <summary>
    /// The file always receives the message; the console switch runs only in debug builds.
    /// </summary>
    public void Log(ELogChannel channel, string message) {
        WriteToLogFile(channel, message);

        // Only log to console if we are a debug build
        if (UnityEngine.Debug.isDebugBuild) {
            switch (channel) {
                case ELogChannel.Warning: {
                    Debug.LogWarning(message);
                    return;
                }
                case ELogChannel.Error: {
                    Debug.LogError(message);
                    return;
                }
                default: {
                    if (consoleEnabledLogCategories.Contains(channel)) {
                        Debug.Log(message);
                    }
                    return;
                }
            }
        }
    }

    private void WriteToLogFile(ELogChannel channel, string message) {
        if (LogWriter != null) {
            LogWriter.WriteLine(channel.ToString() + ": " + message);
            // Flushing after every line puts each message on disk at once, at the cost of one
            // write per message.
            LogWriter.Flush();
        }
    }
    #endregion
}
