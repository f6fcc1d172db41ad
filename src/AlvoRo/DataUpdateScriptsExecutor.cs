/*
 * Applies one-time data migration steps in ascending version order and records progress in
 * PlayerPrefs. The constructor builds the fixed list of steps and checks that no two share a
 * version; if two do, it logs an error and every later Run call returns without doing anything.
 * Run picks the steps of one priority whose version is above the stored one, runs them lowest
 * first, and stores each step's version right after it runs, so a finished step is not repeated on
 * later launches. Since all priorities share one stored version, the order of Run calls matters: a
 * step is skipped if a higher version was already reached under another priority.
 */
using System.Collections.Generic;
using System.Linq;
using AlvoRo.DataUpdateScripts;
using UnityEngine;

namespace AlvoRo
{
    public class DataUpdateScriptsExecutor
    {
        private bool isInit = false;
        

        private List<IDataUpdateScript> baseDataUpdateScripts;


        private const string DataVersionKey = "DataUpdateScriptsExecutor.DataVersion";

        public int DataVersion
        {
            // Defaults to 0 when the key is absent, so on a first launch every step with a
            // positive version qualifies.
            get { return PlayerPrefs.GetInt(DataVersionKey, 0); }
            private set { PlayerPrefs.SetInt(DataVersionKey, value); }
        }


        public DataUpdateScriptsExecutor()
        {
            if(!FillAndCheckUpdateScripts())
            {
                Debug.LogError("DataUpdateScriptsExecutor: invalid update scripts");
                isInit = false;
                return;
            }

            isInit = true;
        }

        public void Run(int priority)
        {
            if (!isInit)
                return;

            // OrderBy buffers the whole filtered set on first enumeration, so the filter sees the
            // version from before any step runs, and the updates inside the loop do not change
            // which steps are selected.
            var scriptsToRun =
                baseDataUpdateScripts
                    .Where(
                        s => 
                            s.DataVersion > DataVersion
                            && s.Priority == priority)
                    .OrderBy(s => s.DataVersion);

            foreach (var script in scriptsToRun)
            {
                script.Run();
                // For example, with stored version 2 and steps 3 and 4, step 3 runs and 3 is
                // stored, then step 4 runs and 4 is stored. If a step throws, the stored version
                // stays at the last completed step.
                DataVersion = script.DataVersion;
            }
        }

        private bool FillAndCheckUpdateScripts()
        {
            baseDataUpdateScripts =
                new List<IDataUpdateScript>
                {
                        new _3SoundSettingsTransfer(),
                        new _4AchievementsFix()
                };


            // Finds the first step for which a different instance has the same version.
            var invalidScript =
                baseDataUpdateScripts.FirstOrDefault(
                    script => 
                        baseDataUpdateScripts.FirstOrDefault(
                            s => s != script && s.DataVersion == script.DataVersion) != null);

            if(invalidScript != null)
            {
                Debug.LogErrorFormat(
                    "DataUpdateScriptsExecutor: there are two update scripts with same DataVersion {0}: {1} and {2}",
                    invalidScript.DataVersion,
                    invalidScript,
                    baseDataUpdateScripts.FirstOrDefault(
                        s => s != invalidScript && s.DataVersion == invalidScript.DataVersion));
                return false;
            }

            return true;
        }
    }
}
