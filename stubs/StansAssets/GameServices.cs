// Stands in for Stan's Assets' cross-platform game services (SA.CrossPlatform.GameServices): Google Play / Game
// Center sign-in, achievements and saved games. Instead: sign-in signs in one local player at once (each start of
// the game begins signed out; a test may make the next sign-ins fail); achievements are recorded in memory and
// ShowUI prints them; saved games are files in the save folder's "cloud" subfolder (<name>.bin holds the bytes,
// <name>.meta the metadata), so what is loaded is what was saved.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SA.Foundation;
using SA.Foundation.Events;
using SA.Foundation.Templates;
using UnityEngine;

namespace SA.CrossPlatform.GameServices
{
    /// <summary>
    /// Sign-in state lives in one shared client, and UM_GameService swaps in a new one on each
    /// engine restart. The saved-games calls check that client when they are called, do their file
    /// work straight away, and only delay the callback by a frame, so an answer shows the state at
    /// the time of the call. The platform services instead open native sign-in and achievement
    /// screens and talk to the store's servers; nothing here leaves the machine.
    /// </summary>
    public enum UM_PlayerState
    {
        SignedOut,
        SignedIn
    }

    public class UM_iPlayer
    {
        internal UM_iPlayer(string id, string displayName)
        {
            Id = id;
            DisplayName = displayName;
        }

        public string Id { get; }
        public string DisplayName { get; }
    }

    public class UM_PlayerInfo
    {
        internal UM_PlayerInfo(UM_PlayerState state, UM_iPlayer player)
        {
            State = state;
            Player = player;
        }

        public UM_PlayerState State { get; }
        public UM_iPlayer Player { get; }
    }

    public class UM_iSignInClient
    {
        private readonly SA_iEvent onPlayerUpdated = new SA_iEvent();

        public SA_iEvent OnPlayerUpdated { get { return onPlayerUpdated; } }
        public UM_PlayerInfo PlayerInfo { get; private set; } = new UM_PlayerInfo(UM_PlayerState.SignedOut, null);

        // For tests only: how many sign-ins still answer failed, and with which error code.
        internal int failures, failureCode;

        // Signs in the one local player; the change and the success arrive on the next frame.
        public void SingIn(Action<SA_Result> callback)
        {
            SA_Later.NextFrame(() =>
            {
                if (failures > 0)
                {
                    failures--;
                    if (callback != null) callback(new SA_Result(new SA_Error(failureCode, "Sign-in failed")));
                    return;
                }
                SetPlayer(new UM_PlayerInfo(UM_PlayerState.SignedIn, new UM_iPlayer("local-player", "Local Player")));
                if (callback != null) callback(new SA_Result());
            });
        }

        public void SingOut(Action<SA_Result> callback)
        {
            SA_Later.NextFrame(() =>
            {
                SignOutNow();
                if (callback != null) callback(new SA_Result());
            });
        }

        internal void SignOutNow()
        {
            SetPlayer(new UM_PlayerInfo(UM_PlayerState.SignedOut, null));
        }

        internal bool IsSignedIn { get { return PlayerInfo.State == UM_PlayerState.SignedIn; } }

        private void SetPlayer(UM_PlayerInfo info)
        {
            PlayerInfo = info;
            onPlayerUpdated.Invoke();
        }
    }

    public class UM_iAchievementsClient
    {
        // The achievements the game has reported unlocked.
        private readonly HashSet<string> unlocked = new HashSet<string>();

        public void Unlock(string achievementId, Action<SA_Result> callback = null)
        {
            unlocked.Add(achievementId);
            if (callback != null) SA_Later.NextFrame(() => callback(new SA_Result()));
        }

        public void ShowUI()
        {
            var ids = unlocked.OrderBy(id => id, StringComparer.Ordinal).ToList();
            Console.WriteLine("achievements: " + ids.Count);
            foreach (var id in ids) Console.WriteLine("achievement " + id + " unlocked");
        }
    }

    public class UM_SaveInfo
    {
        public UM_SaveInfo() { }

        public long ProgressValue { get; private set; }
        internal long PlayedTimeMillis { get; private set; }

        public void SetProgressValue(long value) { ProgressValue = value; }
        public void SetPlayedTimeMillis(long value) { PlayedTimeMillis = value; }

        internal string Write(string deviceName)
        {
            return "progress=" + ProgressValue.ToString(CultureInfo.InvariantCulture) + "\n"
                + "playedTimeMillis=" + PlayedTimeMillis.ToString(CultureInfo.InvariantCulture) + "\n"
                + "device=" + deviceName + "\n";
        }

        internal static UM_SaveInfo Read(string text, out string deviceName)
        {
            var info = new UM_SaveInfo();
            deviceName = "";
            foreach (var line in text.Split('\n'))
            {
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                string key = line.Substring(0, eq), value = line.Substring(eq + 1);
                if (key == "progress") info.ProgressValue = long.Parse(value, CultureInfo.InvariantCulture);
                else if (key == "playedTimeMillis") info.PlayedTimeMillis = long.Parse(value, CultureInfo.InvariantCulture);
                else if (key == "device") deviceName = value;
            }
            return info;
        }
    }

    public class UM_iSavedGameMetadata
    {
        internal UM_iSavedGameMetadata(string name, string deviceName)
        {
            Name = name;
            DeviceName = deviceName;
        }

        public string Name { get; }
        public string DeviceName { get; }
    }

    public class UM_SavedGamesMetadataResult : SA_Result
    {
        internal UM_SavedGamesMetadataResult(List<UM_iSavedGameMetadata> snapshots) { Snapshots = snapshots; }
        internal UM_SavedGamesMetadataResult(SA_Error error) : base(error) { Snapshots = new List<UM_iSavedGameMetadata>(); }

        public List<UM_iSavedGameMetadata> Snapshots { get; }
    }

    public class UM_SavedGameDataLoadResult : SA_Result
    {
        internal UM_SavedGameDataLoadResult(byte[] data, UM_SaveInfo meta)
        {
            Data = data;
            Meta = meta;
        }

        internal UM_SavedGameDataLoadResult(SA_Error error) : base(error) { }

        public byte[] Data { get; }
        public UM_SaveInfo Meta { get; }
    }

    // The cloud: one file pair per snapshot name in <save folder>/cloud. Works only for a signed-in player.
    // Each call does its work at once and answers on the next frame.
    public class UM_iSavedGamesClient
    {
        private const string ThisDevice = "local device";

        private static string Folder { get { return Path.Combine(EngineHost.SaveDir, "cloud"); } }
        private static string DataPath(string name) { return Path.Combine(Folder, name + ".bin"); }
        private static string MetaPath(string name) { return Path.Combine(Folder, name + ".meta"); }

        private static SA_Error NotSignedIn() { return new SA_Error(4, "Not signed in"); }

        public void FetchSavedGames(Action<UM_SavedGamesMetadataResult> callback)
        {
            UM_SavedGamesMetadataResult result;
            if (!UM_GameService.SignInClient.IsSignedIn)
            {
                result = new UM_SavedGamesMetadataResult(NotSignedIn());
            }
            else
            {
                var snapshots = new List<UM_iSavedGameMetadata>();
                if (Directory.Exists(Folder))
                {
                    // Snapshots are listed from the .bin files alone, in ordinal name order. A
                    // name whose .meta file is missing still appears, with an empty device name.
                    foreach (var file in Directory.GetFiles(Folder, "*.bin").OrderBy(f => f, StringComparer.Ordinal))
                    {
                        string name = Path.GetFileNameWithoutExtension(file);
                        string device;
                        ReadMeta(name, out device);
                        snapshots.Add(new UM_iSavedGameMetadata(name, device));
                    }
                }
                result = new UM_SavedGamesMetadataResult(snapshots);
            }
            SA_Later.NextFrame(() => callback(result));
        }

        public void LoadGameWithMeta(UM_iSavedGameMetadata game, Action<UM_SavedGameDataLoadResult> callback)
        {
            UM_SavedGameDataLoadResult result;
            if (!UM_GameService.SignInClient.IsSignedIn)
            {
                result = new UM_SavedGameDataLoadResult(NotSignedIn());
            }
            else if (game == null || !File.Exists(DataPath(game.Name)))
            {
                result = new UM_SavedGameDataLoadResult(new SA_Error(26, "No such saved game"));
            }
            else
            {
                string device;
                var meta = ReadMeta(game.Name, out device);
                result = new UM_SavedGameDataLoadResult(File.ReadAllBytes(DataPath(game.Name)), meta);
            }
            SA_Later.NextFrame(() => callback(result));
        }

        public void SaveGameWithMeta(string name, byte[] data, UM_SaveInfo saveInfo, Action<SA_Result> callback)
        {
            SA_Result result;
            if (!UM_GameService.SignInClient.IsSignedIn)
            {
                result = new SA_Result(NotSignedIn());
            }
            else
            {
                Directory.CreateDirectory(Folder);
                File.WriteAllBytes(DataPath(name), data);
                File.WriteAllText(MetaPath(name), (saveInfo ?? new UM_SaveInfo()).Write(ThisDevice));
                result = new SA_Result();
            }
            SA_Later.NextFrame(() => callback(result));
        }

        public void Delete(UM_iSavedGameMetadata game, Action<SA_Result> callback)
        {
            SA_Result result;
            if (!UM_GameService.SignInClient.IsSignedIn)
            {
                result = new SA_Result(NotSignedIn());
            }
            else if (game == null || !File.Exists(DataPath(game.Name)))
            {
                result = new SA_Result(new SA_Error(26, "No such saved game"));
            }
            else
            {
                File.Delete(DataPath(game.Name));
                File.Delete(MetaPath(game.Name));
                result = new SA_Result();
            }
            SA_Later.NextFrame(() => callback(result));
        }

        private static UM_SaveInfo ReadMeta(string name, out string deviceName)
        {
            string path = MetaPath(name);
            if (!File.Exists(path))
            {
                deviceName = "";
                return new UM_SaveInfo();
            }
            return UM_SaveInfo.Read(File.ReadAllText(path), out deviceName);
        }
    }

    public static class UM_GameService
    {
        private static UM_iSignInClient signInClient = new UM_iSignInClient();
        private static readonly UM_iAchievementsClient achievementsClient = new UM_iAchievementsClient();
        private static readonly UM_iSavedGamesClient savedGamesClient = new UM_iSavedGamesClient();

        // A new start of the game begins signed out, with no listeners.
        static UM_GameService()
        {
            EngineHost.Restarted += () => signInClient = new UM_iSignInClient();
        }

        public static UM_iSignInClient SignInClient { get { return signInClient; } }

        // For tests only: the next count sign-ins answer failed with this error code.
        public static void FailNextSignIns(int code, int count)
        {
            signInClient.failureCode = code;
            signInClient.failures = count;
        }
        public static UM_iAchievementsClient AchievementsClient { get { return achievementsClient; } }
        public static UM_iSavedGamesClient SavedGamesClient { get { return savedGamesClient; } }
    }
}
