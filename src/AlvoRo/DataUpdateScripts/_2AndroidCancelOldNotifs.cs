/*
 * Data update version 2, which clears the notification keys kept in PlayerPrefs, including the
 * last-id counter and the six reminder and event flags.
 */
using UnityEngine;

namespace AlvoRo.DataUpdateScripts
{
	public class _2AndroidCancelOldNotifs: IDataUpdateScript
	{
		public int DataVersion {get{ return 2;}}
		
		public int Priority {get{return 0;}}
		
		public void Run()
		{
			// One less than the stored counter; a missing key gives 1 - 1 = 0.
			int maxNotificationId = PlayerPrefs.GetInt("NotificationManager.lastNotificationId", 1)-1;

			const int rangeOfMostPopularNotifIds = 5;
			for(int id = maxNotificationId - rangeOfMostPopularNotifIds; id <= maxNotificationId; id++)
			{
				if(id<1)
					break;
			}
			
			// Once the key is deleted, later reads fall back to their default.
			PlayerPrefs.DeleteKey("NotificationManager.lastNotificationId");
			
			PlayerPrefs.DeleteKey("NotificationManager.LaunchReminder1Day");
			PlayerPrefs.DeleteKey("NotificationManager.LaunchReminder3Day");
			PlayerPrefs.DeleteKey("NotificationManager.LaunchReminder7Day");
			PlayerPrefs.DeleteKey("NotificationManager.LaunchReminder14Day");
			PlayerPrefs.DeleteKey("NotificationManager.ExplorationEnded");
			PlayerPrefs.DeleteKey("NotificationManager.EnergyRestored");
		}
	}
}
