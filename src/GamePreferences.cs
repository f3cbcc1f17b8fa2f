/*
 * Stores the player's last profile, world and server choices, together with a list of recent
 * servers, as an XML file in the user's application-data folder. LoadPreferences must run before
 * Instance is used. GameManager calls it in Awake and calls SavePreferences when the application
 * quits. A missing or unreadable file is replaced with defaults, which are written back at once.
 * Recent servers are identified by their server name.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;

public class GamePreferences
{
    /// <summary>
    /// This resolves to the Thor folder inside application data, holding Game.prefs.
    /// </summary>
    public static string SaveFilePath = Path.Combine(Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ), Path.Combine(GameManager.GameName, "Game.prefs"));
    /// <summary>
    /// XmlSerializer writes these public fields, so renaming one changes the file format.
    /// </summary>
    public string LastProfileName;
    public string LastWorldName;
    public string LastServerName;
    public string LastServerIP;
    public List<ServerSave> RecentServers;

    public static GamePreferences Instance { get; private set; }

    public static void LoadPreferences()
    {
        if (!File.Exists(SaveFilePath))
        {
            Instance = new GamePreferences();
            Instance.SavePreferences();

            return;
        }
        
        StreamReader fileStream = null;
        try
        {
            fileStream = new StreamReader(SaveFilePath);
            XmlSerializer serializer = new XmlSerializer(typeof(GamePreferences));
            Instance = serializer.Deserialize(fileStream) as GamePreferences;

            fileStream.Close();
        }
        catch( Exception ex )
        {
            if (fileStream != null)
            {
                fileStream.Close();
            }

            LogService.LogMessage( ELogChannel.Error, "Error loading game preference file. " + ex.Message );

            // Any load failure, whether I/O or bad XML, falls back to defaults and overwrites the
            // unreadable file.
            Instance = new GamePreferences();
            Instance.SavePreferences();
        }
    }

    public void SavePreferences()
    {
        string path = Path.GetDirectoryName(SaveFilePath);
        if (!Directory.Exists(path))
        {
            try
            {
                Directory.CreateDirectory(path);
            }
            catch
            {
                // Without the directory the file cannot be written, so saving stops here.
                LogService.LogMessage(ELogChannel.Error, "Could not create save directory for game preferences.");
                return;
            }
        }

        Stream fileStream = null;

        if (File.Exists(SaveFilePath))
        {
            File.Delete(SaveFilePath);
        }

        try
        {
            fileStream = File.Open(SaveFilePath, FileMode.Create);
            XmlSerializer serializer = new XmlSerializer(GetType());
            serializer.Serialize(fileStream, this);

            fileStream.Close();
        }
        catch (Exception ex)
        {
            if (fileStream != null)
            {
                fileStream.Close();
            }

            LogService.LogMessage(ELogChannel.Error, "Error while serializing game preference file. " + ex.Message);
        }
    }

    public void AddRecentServer(ServerSave server)
    {
        // The list is created even when a null server is passed and nothing is added.
        if (RecentServers == null)
        {
            RecentServers = new List<ServerSave>();
        }

        if (server != null)
        {
            foreach (ServerSave save in RecentServers)
            {
                // A server whose name is already listed keeps its existing entry and only its IP
                // is updated. New names are appended.
                if (save.ServerName == server.ServerName)
                {
                    save.IPAddress = server.IPAddress;
                    return;
                }
            }

            RecentServers.Add(server);
        }
    }

    public void RemoveRecentServer(string name)
    {
        if (RecentServers != null)
        {
            // The search runs from the end and stops at the first match, so only the last entry
            // with that name is removed.
            for (int i = RecentServers.Count - 1; i >= 0; i--)
            {
                if (RecentServers[i].ServerName == name)
                {
                    RecentServers.RemoveAt(i);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Entries come from a lazy iterator over the live list, and a null list yields nothing.
    /// Changing the list while it is being enumerated throws.
    /// </summary>
    public IEnumerable<ServerSave> GetRecentServers()
    {
        if (RecentServers != null)
        {
            foreach (ServerSave server in RecentServers)
            {
                yield return server;
            }
        }
    }

    /// <summary>
    /// Returns the first entry whose name matches, or null.
    /// </summary>
    public ServerSave GetRecentServer(string name)
    {
        if (RecentServers != null)
        {
            foreach (ServerSave server in RecentServers)
            {
                if (server.ServerName == name)
                {
                    return server;
                }
            }
        }
        return null;
    }
}
