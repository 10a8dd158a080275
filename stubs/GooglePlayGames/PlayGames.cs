// Stand-in for Google Play Games (PlayGamesPlatform, BasicApi, SavedGame): the Social platform of the local player; saved games kept in memory.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : Local
    {
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();
        public static bool DebugLogEnabled { get; set; }

        public ISavedGameClient SavedGame { get; } = new SavedGameClient();

        /// <summary>
        /// The configuration is ignored here and nothing is set up, unlike Play Games, where
        /// InitializeInstance applies the configuration before Activate.
        /// </summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
        }

        /// <summary>Makes this platform Social.Active.</summary>
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        sealed class SavedGameClient : ISavedGameClient
        {
            readonly Dictionary<string, byte[]> saves = new Dictionary<string, byte[]>();

            public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
                => EngineHost.Post(() => callback(SavedGameRequestStatus.Success, new Metadata(filename)));

            public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
            {
                saves.TryGetValue(metadata.Description, out var data);
                EngineHost.Post(() => completedCallback(SavedGameRequestStatus.Success, data));
            }

            /// <summary>
            /// The metadata update is ignored here, and the bytes live only in this in-memory
            /// dictionary for the current run, unlike Play Games, which applies the update and
            /// stores the data with the player's account.
            /// </summary>
            public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                saves[metadata.Description] = updatedBinaryData;
                Debug.Log("Play Games: saved game " + metadata.Description + " written, " + updatedBinaryData.Length + " bytes");
                EngineHost.Post(() => callback(SavedGameRequestStatus.Success, metadata));
            }

            // No one picks in a picker that isn't shown, so the callback never comes.
            public void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI, Action<SelectUIStatus, ISavedGameMetadata> callback)
                => Debug.Log("Play Games: saved game picker '" + uiTitle + "' (no interface here)");
        }

        sealed class Metadata : ISavedGameMetadata
        {
            /// <summary>
            /// Holds the file name here, which keys the in-memory saves; in Play Games the file
            /// name and the description are separate properties.
            /// </summary>
            public string Description { get; }

            public Metadata(string name) => Description = name;
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum DataSource { ReadCacheOrNetwork }

    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder EnableSavedGames() => this;

            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum SavedGameRequestStatus { Success = 1 }

    public enum SelectUIStatus { SavedGameSelected = 1 }

    public enum ConflictResolutionStrategy { UseLongestPlaytime }

    public interface ISavedGameMetadata
    {
        string Description { get; }
    }

    public struct SavedGameMetadataUpdate
    {
        public struct Builder
        {
            public SavedGameMetadataUpdate Build() => new SavedGameMetadataUpdate();
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI, Action<SelectUIStatus, ISavedGameMetadata> callback);
    }
}
