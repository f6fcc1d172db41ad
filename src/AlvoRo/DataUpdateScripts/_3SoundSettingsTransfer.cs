/*
 * Converts the old on/off sound flags into float volumes: a stored 1 or a missing key gives volume
 * 1, and any other value gives 0, for music and sound separately.
 */
using UnityEngine;

namespace AlvoRo.DataUpdateScripts
{
	public class _3SoundSettingsTransfer: IDataUpdateScript
	{
		public int DataVersion {get{ return 3;}}
		
		public int Priority {get{return 0;}}
		
		public void Run()
		{
			float bgmVolume = PlayerPrefs.GetInt("SoundManager.isMusic",1) == 1 ? 1f : 0f;
			PlayerPrefs.SetFloat("SoundManager.MusicVolume", bgmVolume);
			
			float sfxVolume = PlayerPrefs.GetInt("SoundManager.isSound",1) == 1 ? 1f : 0f;
			PlayerPrefs.SetFloat("SoundManager.SoundVolume", sfxVolume);
		}
	}
}
