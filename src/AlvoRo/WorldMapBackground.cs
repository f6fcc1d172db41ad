/*
 * Lays out one world map section. It is placed vertically at the section position minus the
 * offset, so 1200 and 200 give y 1000. It shows the ground sprite for its background id, and a
 * station building only when StationId is above 0.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
	public class WorldMapBackground : MonoBehaviour
	{
		[SerializeField] Image background;
		[SerializeField] Image station;

		[SerializeField] SpriteHolder worldMapSprites;

		public void Init(WorldMapSection section, int offset)
		{
			this.transform.localPosition = new Vector3(0, section.Position - offset, 0);
			this.background.sprite = this.worldMapSprites.GetSprite("ground_" + section.BackroundId);
			this.background.SetNativeSize();
			if (section.StationId > 0)
			{
				this.station.gameObject.SetActive(true);
				this.station.sprite = this.worldMapSprites.GetSprite("building_" + section.StationId);
				this.station.SetNativeSize();
			}
			else
				this.station.gameObject.SetActive(false);
			
		}
		
	}
}
