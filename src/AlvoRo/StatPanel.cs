using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
	/// <summary>
	/// One line of the statistics screen: a lifetime total, or how much of something is unlocked
	/// shown as "unlocked/all" with a filled bar. The menu refreshes it on every opening.
	/// </summary>
	public class StatPanel : MonoBehaviour
	{
		private enum StatType
		{
			Kills,
			Quests,
			RoomsExplored,
			CasesOpened,
			RaidsCompleted,
			Monsters,
			Locations,
			Mercenaries
		}

		[SerializeField] private StatType statType;
		[SerializeField] private Text value;
		[SerializeField] private Image bar;

		public void UpdateState()
		{
			switch (statType)
			{
				case StatType.Kills: ShowTotal(Singleton<StatManager>.Instance.TotalKills); break;
				case StatType.Quests: ShowTotal(Singleton<StatManager>.Instance.TotalQuests); break;
				case StatType.RoomsExplored: ShowTotal(Singleton<StatManager>.Instance.TotalRoomsExplored); break;
				case StatType.CasesOpened: ShowTotal(Singleton<StatManager>.Instance.TotalCasesOpened); break;
				// The current raid is the next one to play.
				case StatType.RaidsCompleted: ShowTotal(Singleton<PlayerProgressManager>.Instance.CurrentRaidId - 1); break;
				case StatType.Monsters:
					ShowUnlocked(Singleton<Monsters>.Instance.GetAllUnlockedCount(), Singleton<Monsters>.Instance.GetAll().Count());
					break;
				case StatType.Locations:
					ShowUnlocked(Singleton<Locations>.Instance.GetAllUnlockedCount(), Singleton<Locations>.Instance.GetAll().Count());
					break;
				case StatType.Mercenaries:
					ShowUnlocked(Singleton<Mercenaries>.Instance.GetAllUnlocked().Count(), Singleton<Mercenaries>.Instance.GetAllCount());
					break;
			}
		}

		private void ShowTotal(int total)
		{
			value.text = total.ToString();
			if (bar != null)
			{
				bar.gameObject.SetActive(false);
			}
		}

		private void ShowUnlocked(int unlocked, int all)
		{
			value.text = unlocked + "/" + all;
			if (bar != null)
			{
				bar.gameObject.SetActive(true);
				// A full bar is set without dividing, which also covers 0/0.
				bar.fillAmount = unlocked >= all ? 1f : (float)unlocked / all;
			}
		}
	}
}
