/*
 * A singleton that shows Unity Ads placements, freezes game time while an ad plays, and reports
 * the result through its two delegates. Every show goes through ShowAdWhenReady, which hands
 * HandleShowResult to the ad as its callback.
 */
using System.Collections;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.Advertisements;
using AlvoRo;
using System;

public class UnityAdsController : SingletonMonoBehaviour<UnityAdsController>
{

	/// <summary>
	/// Both delegates start as empty lambdas, so they can be invoked with no null check.
	/// </summary>
	public Action<bool> OnRewardedVideoEnded = (a) => { };
	public Action OnAnyAdClosed = delegate { };
	string ID = "UNITY_ADS_GAME_ID";
	string interstitialPlacement = "video";
	string rewardedPlacement = "rewardedVideo";

	bool inited = false;
	string lastPlacement;

	/// <summary>
	/// The names themselves are used as placement IDs through ToString.
	/// </summary>
	public enum Placements
	{
		double_experience_rv,
		double_cloning_speed_rv,
		ammo_rv,
		level_reward_rv,
		double_ship_speed_rv
	}

	public void Init()
	{
		if (Advertisement.isSupported)
		{
			Advertisement.Initialize(ID, false);
			inited = true;
		}
		else
		{
			Debug.LogError("Advertisement.isSupported? " + Advertisement.isSupported);
		}
	}

	public void ShowInterstitial()
	{
		StartCoroutine(ShowAdWhenReady(interstitialPlacement));
	}

	public void ShowRewardedVideo()
	{
		StartCoroutine(ShowAdWhenReady(rewardedPlacement));
	}

	public void ShowPlacement(Placements placement)
	{
		StartCoroutine(ShowAdWhenReady(placement.ToString()));
	}

	IEnumerator ShowAdWhenReady(string placement)
	{
		if (!Advertisement.isInitialized)
		{
			// If the SDK is not initialized, nothing is shown, time is not paused and no callback
			// fires.
			yield break;
		}
		// Time stays frozen until HandleShowResult sets timeScale back to 1.
		Time.timeScale = 0;
		// Only one placement is remembered, so a second show started before the first ends
		// overwrites it.
		lastPlacement = placement;

		var options = new ShowOptions { resultCallback = HandleShowResult };
		Advertisement.Show(placement, options);
		SoundManager.Instance.SetMusicSoundVolumeTo0(false);
		Debug.Log("UnityAd Starting " + placement);
	}

	void HandleShowResult(ShowResult result)
	{
		OnAnyAdClosed();
		Time.timeScale = 1;
		// Every placement except the interstitial reports a result; true means the video reached
		// Finished.
		if (lastPlacement != interstitialPlacement)
		{
			if (result == ShowResult.Finished)
			{
				Debug.Log("Video completed - Offer a reward to the player");
				OnRewardedVideoEnded(true);
			}
			else
			{
				OnRewardedVideoEnded(false);
				if (result == ShowResult.Skipped)
				{
					Debug.LogWarning("Video was skipped - Do NOT reward the player");
				}
				else if (result == ShowResult.Failed)
				{
					Debug.LogError("Video failed to show");
				}
			}
		}
	}
}
