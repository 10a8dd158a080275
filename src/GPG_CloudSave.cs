/*
 * Reads and writes one fixed-name saved game on Google Play Games as a UTF-8 string, through a
 * lazily created singleton. Both loading and saving first open the save with automatic conflict
 * resolution that keeps the version with the longest playtime. They then read or commit the bytes
 * and pass the request status to the caller's callback. The last loaded or saved text is kept in
 * saveString, which the load callback receives. Every cloud call casts Social.Active to
 * PlayGamesPlatform, so that platform must be the active one.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using System;
using System.Text;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GPG_CloudSave
{
    static GPG_CloudSave _instance = null;
    public static GPG_CloudSave Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GPG_CloudSave();
            }

            return _instance;
        }
    }

    /// <summary>
    /// showUI creates this once as an empty handler, and every later call reuses it.
    /// </summary>
    static Action<SelectUIStatus, ISavedGameMetadata> selectGameCallback;

    /// <summary>
    /// Checked at the start of each cloud call. When it is false, only a log line is written and no
    /// callback runs.
    /// </summary>
    private bool Authenticated
    {
        get { return Social.Active.localUser.authenticated; }
    }

    /// <summary>
    /// Starts empty and keeps its previous contents when a load returns no data, empty text or an
    /// error.
    /// </summary>
    public string saveString = string.Empty;

    public void LoadFromCloud(Action<SavedGameRequestStatus, string> _callback)
    {
        if (Authenticated)
        {
            Debug.Log("Loading game progress from the cloud.");
            // Open the file to get the cloud data.
            ((PlayGamesPlatform)Social.Active).SavedGame.OpenWithAutomaticConflictResolution(
                m_saveName, DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, (status1, game1) =>
                {
                    if (status1 == SavedGameRequestStatus.Success)
                    {
                        // Read the file
                        ((PlayGamesPlatform)Social.Active).SavedGame.ReadBinaryData(game1, (status2, data) =>
                        {
                            if (status2 == SavedGameRequestStatus.Success)
                            {
                                Debug.Log("SaveGameLoaded, success=" + status2);
                                // A null buffer means nothing has been saved yet, so saveString is
                                // left as it was.
                                if (data == null)
                                {
                                    Debug.Log("No data saved to the cloud yet...");
                                }
                                else
                                {
                                    // Decode cloud data from bytes
                                    Debug.Log("Decoding cloud data from bytes.");
                                    string cloudData = FromBytes(data);
                                    if (cloudData != string.Empty)
                                    {
                                        saveString = cloudData;
                                    }
                                    else
                                    {
                                        Debug.Log("Loaded save string doesn't have any content");
                                    }
                                }
                            }
                            else
                            {
                                Debug.LogWarning("Error reading game: " + status2);
                            }

                            // Runs after both a successful and a failed read, passing whatever
                            // saveString holds. When opening the save fails, this callback is
                            // never reached.
                            _callback(status2, saveString);
                        });
                    }
                    else
                    {
                        Debug.LogWarning("Error opening game: " + status1);
                    }
                });
        }
        else
        {
            Debug.Log("Not authenticated!");
        }
    }

    public void SaveToCloud(string SaveData, Action<SavedGameRequestStatus> _callback)
    {
        if (Authenticated)
        {
            Debug.Log("Saving progress to the cloud... filename: " + m_saveName);
            ((PlayGamesPlatform)Social.Active).SavedGame.OpenWithAutomaticConflictResolution(
                m_saveName, 
                DataSource.ReadCacheOrNetwork,
                ConflictResolutionStrategy.UseLongestPlaytime,
                (status1, game1) =>
                {
                    if (status1 == SavedGameRequestStatus.Success)
                    {
                        // Stored before the commit, so saveString holds the new text even if the
                        // commit then fails.
                        saveString = SaveData;

                        byte[] saveData = ToBytes();
                        // An empty metadata update changes neither the description nor the
                        // playtime; only the data is written.
                        SavedGameMetadataUpdate updatedMetadata = new SavedGameMetadataUpdate.Builder().Build();
                            ((PlayGamesPlatform)Social.Active).SavedGame.CommitUpdate(game1, updatedMetadata, saveData, (status2, game2) =>
                            {
                                if (status2 == SavedGameRequestStatus.Success)
                                {
                                    Debug.Log("Game " + game2.Description + " written");
                                }
                                else
                                {
                                    Debug.LogWarning("Error saving game: " + status2);
                                }

                                _callback(status2);
                            });
                    }
                    else
                    {
                        Debug.LogWarning("Error opening game: " + status1);
                    }
                });
        }
        else
        {
            Debug.Log("Not authenticated!");
        }
    }

    /// <summary>
    /// Every load and save uses this one name, so each account has a single cloud slot.
    /// </summary>
    static string m_saveName = "game_save_name";

    // Serialize the save string to bytes
    byte[] ToBytes()
    {
        byte[] bytes = Encoding.UTF8.GetBytes(saveString);
        return bytes;
    }

    // Deserialize bytes into a string
    string FromBytes(byte[] bytes)
    {
        string s = Encoding.UTF8.GetString(bytes);
        return s;
    }

    /// <summary>
    /// The picker's result goes to a handler that does nothing, so showUI only displays the dialog.
    /// </summary>
    public void showUI()
    {
        ILocalUser user = Social.localUser;
        if (selectGameCallback == null)
        {
            selectGameCallback = ((SelectUIStatus status, ISavedGameMetadata game) =>
            {

            });
        }

        ShowSaveSystemUI(user, selectGameCallback);
    }

    void ShowSaveSystemUI(ILocalUser user, Action<SelectUIStatus, ISavedGameMetadata> callback)
    {
        uint maxItemsToCreate = 3;     //How many new saved games the player should be able to create
        bool allowAddButton = true;
        bool allowDelete = true;       //Whether the player can use this interface to delete save games
        var savedGamesAPI = PlayGamesPlatform.Instance.SavedGame;
        if (savedGamesAPI != null)
        {
            savedGamesAPI.ShowSelectSavedGameUI(user.userName + "'s saves",
                maxItemsToCreate,
                allowAddButton,
                allowDelete,
                (status, saveGame) => {
                    // Closing the picker without choosing a save reopens it, so the picker stays
                    // up until a save is selected.
                    if (status != SelectUIStatus.SavedGameSelected)
                    {
                        // on cancel or error, show the selection UI again
                        ShowSaveSystemUI(user, callback);
                        return;
                    }

                    if (callback != null)
                    {
                        callback(status, saveGame);
                    }
                });
        }
        else
        {
            Debug.LogError("Save Game client is null...");
        }
    }
}
