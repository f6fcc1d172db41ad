/*
 * Shows unlocked monster and location counts, the unlocked monsters, and two achievement progress
 * values as rich text in a Text element. UpdateInfo refreshes this every half second by starting a
 * fresh copy of itself. Start destroys the GameObject on its first frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo {
    public class DebugInfo: MonoBehaviour {
        public Text debugText;

        private int lastMonstersCount;
        private int lastLocationsCount;


        void Start()
        {
            Destroy(this.gameObject);
        }

        private IEnumerator UpdateInfo()
        {
            var monstersCount = Singleton<Monsters>.Instance.GetAllUnlockedCount();
            var locationsCount = Singleton<Locations>.Instance.GetAllUnlockedCount();

            var text = "";

            // A count that changed since the last pass is shown in red, and an unchanged one in
            // white.
            var colorM = (monstersCount == lastMonstersCount) ? "white" : "red";
            var colorL = (locationsCount == lastLocationsCount) ? "white" : "red";
            text += "<color="+colorM+">mnstrs: "+monstersCount+"</color>\n";
            foreach(var x in Singleton<Monsters>.Instance.GetAllUnlocked()) {
                text += "<size=5>"+x+"</size> ";
            }
            text += "\n<color="+colorL+">lctns: "+locationsCount+"</color>\n";
            debugText.text = text;
            // This appends to debugText.text, so it must run after the assignment above, or the
            // assignment would erase its lines.
            addAchievementsSelectively();

            // After a change, the red highlight is kept for an extra two seconds before the new
            // counts are recorded as the baseline.
            if(monstersCount != lastMonstersCount || locationsCount != lastLocationsCount) {
                yield return new WaitForSeconds(2f);
            }

            lastMonstersCount = monstersCount;
            lastLocationsCount = locationsCount;

            yield return new WaitForSeconds(0.5f);

            // Repeats by starting a new coroutine instead of looping, once this pass's waits have
            // finished.
            StartCoroutine(UpdateInfo());
        }

        private void addAchievementsSelectively() {
			var dawnOfTheDeadProgress = Singleton<AchievManager>.Instance.currentProgressForAch(AchievManager.Achiev.DawnOfTheDead);
			var atAnyCostProgress = Singleton<AchievManager>.Instance.currentProgressForAch(AchievManager.Achiev.AtAnyCost);
            debugText.text += "-------------------------------\n";
            debugText.text += "zombies "+dawnOfTheDeadProgress+"\n";
            debugText.text += "corpses "+atAnyCostProgress+"\n";
            debugText.text += "-------------------------------\n";

            // Appends the raw stored achievement data string from PlayerPrefs.
            debugText.text += PlayerPrefs.GetString("AchievManager.data1")+"\n";
        }

    }
}
