/*
 * A one-time post-update walkthrough that grants a gold reward and a 300 DNA reward, each guarded
 * by a PlayerPrefs flag. Show opens the screen only when at least one reward is pending. The steps
 * chain through tutorial actions and nextAction: step1 to step2 to step3, with a level message
 * only when the condition holds, then step4 for gold, step5 for DNA, and finally finish.
 */
using System;
using AlvoRo;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UpdateScreen : CommonMenu
{
	public int perks;

	[SerializeField] private TutorialScreen tutorialScreen;
	[SerializeField] private Image RewardImage;
	[SerializeField] private Image RewardIcon;
	[SerializeField] private Text RewardText;
	[SerializeField] private Button BackButton;

	[SerializeField] private Sprite dnaIconSprite;
	[SerializeField] private Sprite dnaBoxSprite;

	private Action nextAction = null;

	public static void Show()
	{
		Debug.Log("needToShowUpdateInfo " + needToShowUpdateInfo);
		Debug.Log("needToRewardDna " + needToRewardDna);
		Debug.Log("needToRewardGold " + needToRewardGold);

		if (needToRewardDna || needToRewardGold)
		{
			var updateScreen = FindObjectOfType<MenuManager>().OpenMenu<UpdateScreen>().GetComponent<UpdateScreen>();
			// perks is only logged in Init.
			updateScreen.perks = Mercenaries.fullPerkLevelsCount;
			updateScreen.Init();
			SharedPanel.Instance.setVisibleForArsenalButton(false, true, 0, 0.05f);
			SharedPanel.Instance.setVisibleForMoneyBars(false, true);
		}
	}

	public static bool needToShowUpdateInfo
	{
		// needToShowUpdateInfo is only logged; it does not decide whether the screen opens.
		get { return PlayerPrefs.GetInt("UpdateInfoWatched", 0) == 1 ? false : true; }
	}

	public static bool needToRewardDna
	{
		get { return PlayerProfile.EndlessEnergy && PlayerPrefs.GetInt("UpdateDnaRewarded", 0) != 1; }
	}

	public static bool needToRewardGold
	{
		get { return (Mercenaries.fullUpgradeGoldReward > 0) && PlayerPrefs.GetInt("UpdateGoldRewarded", 0) != 1; }
	}

	public void Init()
	{
		Debug.Log("UpdateScreen Init() " + perks);
		step1();
	}

	public void Next()
	{
		SoundManager.Instance.ButtonClick();
		if (nextAction != null)
		{
			nextAction();
		}
	}

	private void step1()
	{
		tutorialScreen.Description.text = Singleton<LocalizationManager>.Instance.Get("upgrade.msg1");
		tutorialScreen.SetAction(step2);
		GetWindow.gameObject.SetActive(false);
		StartSequenceOn(tutorialScreen.transform);
		// Clearing nextAction makes Next do nothing until a reward step sets it.
		nextAction = null;
	}
	private void step2()
	{
		tutorialScreen.Description.text = Singleton<LocalizationManager>.Instance.Get("upgrade.msg2");
		tutorialScreen.SetAction(step3);
		nextAction = null;
	}
	private void step3()
	{
		int commonLevel = 0;
		int unlockedCount = 0;
		foreach (var m in Mercenaries.Instance.GetAll())
		{
			if (m.IsUnlocked)
			{
				unlockedCount++;
				commonLevel += m.Level;
			}
		}
		// True when the unlocked mercenaries average above level 1: levels 1, 1 and 2 give 4 > 3.
		if (commonLevel > unlockedCount)
		{
			tutorialScreen.Description.text = Singleton<LocalizationManager>.Instance.Get("upgrade.msg3");
			tutorialScreen.SetAction(step4);
		}
		else
		{
			step4();
		}
	}
	private void step4()
	{
		if (needToRewardGold)
		{
			tutorialScreen.Description.text = Singleton<LocalizationManager>.Instance.Get("upgrade.msg4");
			// The tutorial panel gets no action here, so progress continues through Next and then
			// GetGold.
			tutorialScreen.SetAction(null);
			showGoldReward();
		}
		else
		{
			step5();
		}
	}

	private void showGoldReward()
	{
		GetWindow.gameObject.SetActive(true);
		StartSequenceOn(GetWindow);
		RewardText.text = Mercenaries.fullUpgradeGoldReward + "";
		nextAction = GetGold;
	}

	private void GetGold()
	{
		// Cleared before the grant, so a second Next press cannot pay out twice.
		nextAction = null;
		Credits.Instance.Value += Mercenaries.fullUpgradeGoldReward;
		SharedPanel.Instance.setVisibleForMoneyBars(true, true);
		Vector2 localPoint;
		Vector2 screenPoint = canvas.worldCamera.WorldToScreenPoint(RewardIcon.GetComponent<RectTransform>().position);
		// Converts the reward icon's world position to the canvas's local space so the flying
		// credits start from the icon.
		RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.GetComponent<RectTransform>(), screenPoint, canvas.worldCamera, out localPoint);
		FlyingObjsManager.Instance.SpawnCredits(localPoint, Vector2.zero);
		// The flag is set after the grant; once it is set, needToRewardGold becomes false.
		PlayerPrefs.SetInt("UpdateGoldRewarded", 1);
		DOVirtual.DelayedCall(0.5f, () =>
		{
			step5();
		});
	}

	private void step5()
	{
		if (needToRewardDna)
		{
			GetWindow.gameObject.SetActive(true);
			tutorialScreen.Description.text = Singleton<LocalizationManager>.Instance.Get("upgrade.msg5");
			tutorialScreen.SetAction(null);
			tutorialScreen.animateGirl();
			// 300 here must match the amount that GetDna grants.
			RewardText.text = "300";
			RewardImage.sprite = dnaBoxSprite;
			RewardImage.SetNativeSize();
			RewardIcon.sprite = dnaIconSprite;
			nextAction = GetDna;
		}
		else
		{
			finish();
		}
	}

	private void GetDna()
	{
		nextAction = null;
		// The DNA value rises by 300 over 0.3 s.
		DNAs.Instance.setValue(DNAs.Instance.Value + 300, 0.3f);
		SharedPanel.Instance.setVisibleForMoneyBars(true, true);
		Vector2 localPoint;
		Vector2 screenPoint = canvas.worldCamera.WorldToScreenPoint(RewardIcon.GetComponent<RectTransform>().position);
		RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.GetComponent<RectTransform>(), screenPoint, canvas.worldCamera, out localPoint);
		FlyingObjsManager.Instance.SpawnDna(localPoint, Vector2.zero, 300);
		PlayerPrefs.SetInt("UpdateDnaRewarded", 1);
		DOVirtual.DelayedCall(0.5f, () =>
		{
			finish();
		});
	}

	private void finish()
	{
		GetWindow.gameObject.SetActive(false);
		tutorialScreen.Description.text = Singleton<LocalizationManager>.Instance.Get("upgrade.msg6");
		tutorialScreen.SetAction(close);
		StartSequenceOn(tutorialScreen.transform);
		// Marks the walkthrough as watched and saves to the cloud before the player closes the
		// screen.
		PlayerPrefs.SetInt("UpdateInfoWatched", 1);
		Singleton<CloudSaver>.Instance.Save();
	}

	private void close()
	{
		SharedPanel.Instance.setVisibleForArsenalButton(false, true, 0, 0.05f);
		SharedPanel.Instance.setVisibleForMoneyBars(true, true);
		FindObjectOfType<MenuManager>().CloseMenu<UpdateScreen>();
	}

	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}
}
