/*
 * Shows one daily reward slot. Init picks the icon from the reward type, reading value as an item
 * or weapon type or ignoring it for a gold box, and UpdateState marks visited and current days.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
	public class DailyRewardPanel : MonoBehaviour
	{
		[SerializeField] Image icon;
		[SerializeField] Image okay;
		[SerializeField] Image border;

		[SerializeField] SpriteHolder itemSpHolder;

		[SerializeField] Sprite goldboxSprite;

		public void Init(DailyRewards.RewardType rewardType, int value)
		{
			switch(rewardType)
			{
				case DailyRewards.RewardType.Goldbox:
					this.icon.sprite = this.goldboxSprite;
					break;

				case DailyRewards.RewardType.Item:
					var itemType = (IngameItem.ItType)value;
					this.icon.sprite = this.itemSpHolder.GetSprite("item_" + itemType.ToString().ToLower());
					break;

				case DailyRewards.RewardType.Weapon:
					var wpType = (Weapon.WpType)value;
					// Weapon sprites are keyed by the bare lowercased name, while item sprites use
					// an item_ prefix.
					this.icon.sprite = this.itemSpHolder.GetSprite(wpType.ToString().ToLower());
					break;
			}

			this.icon.SetNativeSize();
		}

		public void UpdateState(bool wasVisited, bool isCurrent)
		{
			if (wasVisited)
			{
				// Visited rewards are dimmed to half opacity and ticked.
				this.icon.color = new Color(1, 1, 1, 0.5f);
				this.okay.gameObject.SetActive(true);
			}
			else
			{
				this.icon.color = new Color(1, 1, 1, 1);
				this.okay.gameObject.SetActive(false);
			}

			this.border.gameObject.SetActive(isCurrent);
		}
	}
}
