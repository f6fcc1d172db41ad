/*
 * Tracks the ship's level and credit total and runs a timed exploration cycle: Normal, Exploring,
 * NeedTakeReward, then back to Normal. Level costs and exploration times come from the config row
 * passed to ParseLine, which must run before Load because Load reads LevelCosts[1]. OnUpdate is
 * hooked to GameManager.Updated in the constructor and moves an exploration to NeedTakeReward once
 * its finish time passes. Level, credits and exploration state are written to PlayerPrefs as three
 * strings passed through B64X.Encrypt.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlvoRo
{
    public class Spaceship : Singleton<Spaceship>, IConfigParser
    {
        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without any subscriber.
        /// </summary>
        public event Action OnNextLevelGained = () => { };
        public event Action BeforeNextLevel = () => { };
        public event Action OnExplorationStarted = () => { };
        public event Action OnExplorationFinished = () => { };
        public event Action OnExplorationNeedTakeReward = () => { };

        private const string EncriptionPassword = "ENCRYPTION_PASSWORD_PLACEHOLDER";

        public enum SpaceshipState
        {
            Normal,
            Exploring,
            NeedTakeReward,
            FinishedExploration
        }

        public string TableKey { get; set; }

        public int CurrentLevel { get; private set; }

        public int CurrentCredits { get; private set; }

        public bool IsLastLevelReached { get { return CurrentLevel >= MaxLevel; } }

        public int MaxLevel { get { return 6; } }

        /// <summary>
        /// Credits accumulate rather than being spent, so both getters index LevelCosts by level.
        /// AddCredits reads index CurrentLevel + 1 only while IsLastLevelReached is false.
        /// </summary>
        public int NextLevelCredits { get { return LevelCosts[CurrentLevel + 1]; } }

        public int BaseCredits { get { return LevelCosts[CurrentLevel]; } }

        public List<int> LevelCosts { get; private set; }

        public List<int> LevelExploreTime { get; private set; }

        public DateTime StartExplorationTime { get; private set; }

        public DateTime FinishExplorationTime { get; private set; }

        public SpaceshipState State { get; private set; }

        public int OnExplorationEndCounts { get; private set; }

        public void Clear()
        {
        }

        public Spaceship()
        {
            InitTableKey("spaceship");
            GameManager.Updated += OnUpdate;
        }

        public void InitTableKey(string key)
        {
            TableKey = key;
        }

        public void AddCredits(int credits)
        {
            CurrentCredits += credits;

            // Raises at most one level per call, even if the total passes several thresholds. For
            // example, with LevelCosts[2] = 250, a level-1 ship holding 240 credits gets
            // AddCredits(20), reaches 260 ≥ 250 and moves to level 2.
            if (!IsLastLevelReached && CurrentCredits >= NextLevelCredits)
            {
                BeforeNextLevel();
                CurrentLevel++;
                OnNextLevelGained();

                Quests.Instance.RegisterEvent(Quest.QtType.UpgradeSpaceship, 1);
            }

            SaveLevelAndCredits();
        }

        public void StartExploration()
        {
            if (State != SpaceshipState.Normal)
                return;

            Quests.Instance.RegisterEvent(Quest.QtType.SendSpaceship, 1);

            StartExplorationTime = DateTime.Now;
            // LevelExploreTime is indexed by level and holds seconds; local DateTime.Now is used
            // both here and in OnUpdate.
            FinishExplorationTime = StartExplorationTime.AddSeconds(LevelExploreTime[CurrentLevel]);

            State = SpaceshipState.Exploring;
            OnExplorationStarted();

            SaveExploration();

            CloudSaver.Instance.Save();
        }

        public void RewardTaken()
        {
            if (State != SpaceshipState.NeedTakeReward)
                return;

            // The counter is set to 1 only by Load; otherwise it is 0 and Max keeps it at 0, so
            // either way a single call returns the ship to Normal.
            OnExplorationEndCounts = Math.Max(0, OnExplorationEndCounts - 1);

            if (OnExplorationEndCounts == 0)
            {
                State = SpaceshipState.Normal;

                OnExplorationFinished();
            }

            SaveLevelAndCredits();
            SaveExploration();
        }

        /// <summary>
        /// Columns 0–6 become LevelCosts and columns 7–13 become LevelExploreTime, skipping empty
        /// cells, so a blank cell shifts later levels down one index. Both lists are rebuilt on
        /// every call, so only the last parsed row counts.
        /// </summary>
        public void ParseLine(string[] parsed, string currentHeader)
        {
            LevelCosts = new List<int>();
            LevelExploreTime = new List<int>();

            string s = "";

            for (int i = 0; i < 7; i++)
            {
                s = parsed[i];

                if (!s.Equals(""))
                    LevelCosts.Add(Convert.ToInt32(s));
            }

            for (int i = 7; i < 14; i++)
            {
                s = parsed[i];

                if (!s.Equals(""))
                    LevelExploreTime.Add(Convert.ToInt32(s));
            }
        }

        /// <summary>
        /// Fires once per exploration, because the state leaves Exploring here.
        /// </summary>
        private void OnUpdate()
        {
            if (State == SpaceshipState.Exploring && DateTime.Compare(DateTime.Now, FinishExplorationTime) >= 0)
            {
                State = SpaceshipState.NeedTakeReward;
                OnExplorationNeedTakeReward();
                SaveExploration();
            }
        }

        private void SaveLevelAndCredits()
        {
            PlayerPrefs.SetString("Spaceship.data1", B64X.Encrypt(CurrentLevel.ToString(), EncriptionPassword));
            PlayerPrefs.SetString("Spaceship.data2", B64X.Encrypt(CurrentCredits.ToString(), EncriptionPassword));
        }

        private void SaveExploration()
        {
            // Stored as the state name and two DateTime.ToBinary values separated by spaces; Load
            // splits on the same spaces.
            PlayerPrefs.SetString("Spaceship.data3",
                B64X.Encrypt(State + " " + StartExplorationTime.ToBinary() + " " + FinishExplorationTime.ToBinary(), EncriptionPassword));
        }

        /// <summary>
        /// Starts from level 1 with LevelCosts[1] credits, then overrides each value from
        /// PlayerPrefs when present. A value that fails to decrypt or parse falls back to those
        /// defaults.
        /// </summary>
        public void Load()
        {
            var data1 = PlayerPrefs.GetString("Spaceship.data1", string.Empty);

            CurrentLevel = 1;
            CurrentCredits = LevelCosts[1];

            string data;

            if (!string.IsNullOrEmpty(data1))
            {
                data = data1;

                try
                {
                    data1 = B64X.Decrypt(data, EncriptionPassword);

                    CurrentLevel = Convert.ToInt32(data1);
                }
                catch
                {
                    CurrentLevel = 1;
                }
            }

            var data2 = PlayerPrefs.GetString("Spaceship.data2", string.Empty);

            if (!string.IsNullOrEmpty(data2))
            {
                data = data2;

                try
                {
                    data2 = B64X.Decrypt(data, EncriptionPassword);

                    CurrentCredits = Convert.ToInt32(data2);
                }
                catch
                {
                    CurrentCredits = LevelCosts[1];
                }
            }

            var data3 = PlayerPrefs.GetString("Spaceship.data3", string.Empty);

            if (!string.IsNullOrEmpty(data3))
            {
                data = data3;

                try
                {
                    data3 = B64X.Decrypt(data, EncriptionPassword);

                    var strs = data3.Split(' ');

                    State = (SpaceshipState)Enum.Parse(typeof(SpaceshipState), strs[0]);
                    StartExplorationTime = DateTime.FromBinary(Convert.ToInt64(strs[1]));
                    FinishExplorationTime = DateTime.FromBinary(Convert.ToInt64(strs[2]));
                    // One pending reward is assumed for any restored state, and RewardTaken counts
                    // it down.
                    OnExplorationEndCounts = 1;
                }
                catch
                {
                    // A damaged exploration entry ends loading here and skips the log line.
                    return;
                }
            }

            Debug.Log("Loaded Spaceship " + CurrentLevel);
        }
    }
}
