/*
 * Drives the battle screen's view from the events of a Battle. Init stores the battle and the raid
 * data, subscribes one handler to each battle event, and sets up the background, the merc icon and
 * the ad state of the weapon panel. PrepareForNextUse removes those subscriptions and destroys the
 * remaining panels. Each monster, corpse or item is shown by a pooled BattlePanel kept in the
 * panels list and found by id. A handler finds its panel, updates it, and plays sounds or floating
 * effects. Player health, poison and damage bars are sized against a width of 46 units.
 */
using AlvoRo;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace AlvoRo {
public class BattleViewer : CommonScreen {

	/// <summary>
	/// Vertical step between stacked panels; both the spawn position and the final slot position
	/// advance by this amount.
	/// </summary>
	private const float PanelHeight = 33f;

    /// <summary>
    /// Raised with the panel id when a panel body is tapped; the empty default delegate lets it be
    /// raised when nothing is subscribed.
    /// </summary>
    public event Action<int> OnPanelPressed = id => { };
	/// <summary>
	/// Raised when the player icon button is pressed; it has the same empty default, so raising it
	/// is always valid.
	/// </summary>
	public event Action OnPlayerPerkUsed = () => { };

    public WeaponPanel weaponPanel;

    [SerializeField] private Image levelBackground;
    [SerializeField] private IngameMercIcon mercIcon;
    [SerializeField] private SpriteHolder levelSpHolder;
    [SerializeField] private GameObject tutorialUltra;
    [SerializeField] private GameObject tutorialSwapWeapon;
    [SerializeField] private ObjectPool battlePanelObjectPool;
    [SerializeField] private Transform panelsParent;
    /// <summary>
    /// Spawn baseline: a new panel starts one PanelHeight above this value, or one above the last
    /// panel if that is higher.
    /// </summary>
    [SerializeField] private float upperPanelY;
    /// <summary>
    /// Final baseline: the panel at list index i settles at lowerPanelY + 33 * i + 16.5.
    /// </summary>
    [SerializeField] private float lowerPanelY;
    [SerializeField] private ParticleSystem bloodParticleSystem;
    [SerializeField] private Image heroHealthBar;
    [SerializeField] private Image heroPoisonBar;
    [SerializeField] private Text nymericHeroHealth;
    [SerializeField] private WhiteBar heroHealthWhiteBar;
    [SerializeField] private Image bloodFade;
    [SerializeField] private Image perkBackground;
    [SerializeField] private Image perk;
    [SerializeField] private Image perkBorder;
    [SerializeField] private Button playerIconButton;

    [SerializeField] private ButtonFeedback playerIconButtonFeedback;
	[SerializeField] private ButtonFeedback weaponPanelButtonFeedback;

    private RaidData raidData;
    private Battle currentBattle;
    /// <summary>
    /// Panels in display order. The list index decides each panel's final slot, and every lookup by
    /// id uses First, so the id must be present in the list.
    /// </summary>
    private List<BattlePanel> panels;
	/// <summary>
	/// Looping border fade that runs while the perk is usable; its OnKill callback sets it back to
	/// null, so it is killed at most once before a new one starts.
	/// </summary>
	private Tweener perkTweener;
    private AdsManager adsManager;

	#region Tutorial things

	public void ShowTutorialUltra () {
		tutorialUltra.gameObject.SetActive (true);
	}

    #endregion

    #region Second Life Handling

    /// <summary>
    /// A second chance is offered only once per raid, and the flag for it is kept on RaidData.
    /// </summary>
    public bool CanShowSecondLifeMenu () {
        return !raidData.usedSecondChance;
    }

    public void ShowSecondLifeMenu () {
        if (!CanShowSecondLifeMenu ()) {
            return;
        }
        // The chance is marked as used as soon as the menu opens, before the player answers; the
        // answer comes back through OnRestoredLife.
        var secondLifeMenu = menuManager.OpenMenu<SecondLifeMenu> () as SecondLifeMenu;
        secondLifeMenu.OnRestoredLife += OnRestoredLife;
        raidData.UseSecondChance ();
    }

    #endregion

    #region Tutorial things

    public void ShowTutorialSwapWeapon () {
		tutorialSwapWeapon.gameObject.SetActive (true);
	}

    #endregion

    #region Endgame things

    public void PlayerDied () {
        mercIcon.MakeCorpse ();
    }

    #endregion

    #region Init BattleViewer

    /// <summary>
    /// Must run before any battle event fires, because the handlers use panels, raidData and
    /// currentBattle. The background sprite key is "sector" followed by the location id.
    /// </summary>
    public void Init (Battle battle, RaidData data) {

        adsManager = blackboard.GetObject<AdsManager> ();

		raidData = data;
        currentBattle = battle;

        levelBackground.sprite = levelSpHolder.GetSprite("sector" + data.CurrentLocation.Id);
        // Each Init starts a fresh list; PrepareForNextUse clears the previous one.
        panels = new List<BattlePanel>();

        SharedPanel.Instance.setVisibleForMoneyBars(true, true, 0.2f);
		SharedPanel.Instance.setVisibleForArsenalButton(false, true, 0f, 0.05f);

		#region Battle events subscription

		// Every handler subscribed here has a matching unsubscribe in PrepareForNextUse. An event
		// added to one list and not the other leaves a handler attached to an old battle.
		currentBattle.OnMonsterAdded += OnMonsterAdded;
        currentBattle.OnMonsterRemoved += OnMonsterRemoved;
        currentBattle.OnMonsterHealthUpdated += OnMonsterHealthUpdated;
        currentBattle.OnMonsterTurnedIntoCorpse += OnMonsterTurnedIntoCorpse;
        currentBattle.OnCorpseRemoved += OnCorpseRemoved;
        currentBattle.OnItemAdded += OnItemAdded;
        currentBattle.OnItemGainedAndRemoved += OnItemGainedAndRemoved;
        currentBattle.OnMonsterWhiteBarUpdated += OnMonsterWhiteBarUpdated;
        currentBattle.OnPlayerHealthUpdated += OnPlayerHealthUpdated;
        currentBattle.OnPlayerWhiteBarUpdated += OnPlayerWhiteBarUpdated;
        currentBattle.OnPlayerCritAttacked += OnPlayerCritAttacked;
        currentBattle.OnPlayerMissed += OnPlayerMissed;
        currentBattle.OnPlayerPoisonLevelChanged += OnPlayerPoisonLevelChanged;
        currentBattle.OnMonsterHealed += OnMonsterHealed;
        currentBattle.OnMonsterStoleLife += OnMonsterStoleLife;
        currentBattle.OnMonsterUseAbility += OnMonsterUsedAbility;
        currentBattle.OnMonsterRessurected += OnMonsterRessurected;
        currentBattle.OnMonsterMutatedToSecondShell += OnMonsterMutatedToDoubleShell;
        currentBattle.OnPlayerEmptyAttacked += OnPlayerEmptyAttacked;
        currentBattle.OnSkillCooldownUpdated += OnSkillCooldownUpdated;
        currentBattle.OnPlayerAttacked += OnPlayerAttacked;
        currentBattle.OnFreezePlayerWeapon += OnFreezePlayerWeapon;
        currentBattle.OnAllAbilitiesRemoved += OnMonsterAllAbilitiesRemoved;
		currentBattle.OnMonsterFreezed += OnMonsterFreezed;
        currentBattle.OnItemTurnToMoney += OnItemTurnToMoney;
        currentBattle.OnMonsterTurnToMoney += OnMonsterTurnToMoney;
        currentBattle.OnMonsterAttacked += OnMonsterAttacked;
        currentBattle.OnSkillRepeated += OnSkillRepeated;

		#endregion

		// The icon key is "unit_" plus the lowercased merc type plus the sprite index; the flag is
		// true only for the SuperArmor map event.
		mercIcon.Init("unit_" + data.CurrentMerc.Type.ToString().ToLower() + data.CurrentMerc.spriteIndex, raidData.CurrentMapEvent == MapEvent.SuperArmor);
		weaponPanel.InitAds (adsManager, raidData.UsedVideoAdsReload);
    }

    /// <summary>
    /// Detaches from the current battle and destroys every listed panel outright instead of
    /// returning it to the pool. It uses currentBattle and panels, so it must follow an Init.
    /// </summary>
    public void PrepareForNextUse () {

        #region Battle events unsubscription

        currentBattle.OnMonsterAdded -= OnMonsterAdded;
        currentBattle.OnMonsterRemoved -= OnMonsterRemoved;
        currentBattle.OnMonsterHealthUpdated -= OnMonsterHealthUpdated;
        currentBattle.OnMonsterTurnedIntoCorpse -= OnMonsterTurnedIntoCorpse;
        currentBattle.OnCorpseRemoved -= OnCorpseRemoved;
        currentBattle.OnItemAdded -= OnItemAdded;
        currentBattle.OnItemGainedAndRemoved -= OnItemGainedAndRemoved;
        currentBattle.OnMonsterWhiteBarUpdated -= OnMonsterWhiteBarUpdated;
        currentBattle.OnPlayerHealthUpdated -= OnPlayerHealthUpdated;
        currentBattle.OnPlayerWhiteBarUpdated -= OnPlayerWhiteBarUpdated;
        currentBattle.OnPlayerCritAttacked -= OnPlayerCritAttacked;
        currentBattle.OnPlayerMissed -= OnPlayerMissed;
        currentBattle.OnPlayerPoisonLevelChanged -= OnPlayerPoisonLevelChanged;
        currentBattle.OnMonsterHealed -= OnMonsterHealed;
        currentBattle.OnMonsterStoleLife -= OnMonsterStoleLife;
        currentBattle.OnMonsterUseAbility -= OnMonsterUsedAbility;
        currentBattle.OnMonsterRessurected -= OnMonsterRessurected;
        currentBattle.OnMonsterMutatedToSecondShell -= OnMonsterMutatedToDoubleShell;
        currentBattle.OnPlayerEmptyAttacked -= OnPlayerEmptyAttacked;
        currentBattle.OnSkillCooldownUpdated -= OnSkillCooldownUpdated;
        currentBattle.OnPlayerAttacked -= OnPlayerAttacked;
        currentBattle.OnFreezePlayerWeapon -= OnFreezePlayerWeapon;
        currentBattle.OnAllAbilitiesRemoved -= OnMonsterAllAbilitiesRemoved;
		currentBattle.OnMonsterFreezed -= OnMonsterFreezed;
		currentBattle.OnItemTurnToMoney -= OnItemTurnToMoney;
        currentBattle.OnMonsterTurnToMoney -= OnMonsterTurnToMoney;
        currentBattle.OnMonsterAttacked -= OnMonsterAttacked;
        currentBattle.OnSkillRepeated -= OnSkillRepeated;

        #endregion

        foreach (var panel in panels) {
            Destroy(panel.gameObject);
        }
        panels.Clear();
    }

    /// <summary>
    /// Turns off sound feedback on both buttons and routes clicks on the player icon to the perk
    /// event.
    /// </summary>
    private void Start () {
		playerIconButtonFeedback.useSoundFeedback = false;
		weaponPanelButtonFeedback.useSoundFeedback = false;
		playerIconButton.onClick.AddListener (OnPlayerButtonPressed);
		SharedPanel.Instance.setVisibleForArsenalButton (false, false);
    }
    #endregion

    #region Events hadnlers

    /// <summary>
    /// Called by the second life menu: true resumes the battle, and false ends it with the player
    /// dead.
    /// </summary>
    private void OnRestoredLife(bool restored) {
        if (restored) {
            currentBattle.RestoreAfterSecondLife();
        } else {
            currentBattle.PlayerDiedAfterSecondLife();
        }
    }

    private void OnPlayerButtonPressed () {
		// A press on the player icon also hides the ultra tutorial if it is showing.
		if (tutorialUltra.gameObject.activeSelf) tutorialUltra.gameObject.SetActive (false);
		OnPlayerPerkUsed ();
	}

    private void OnItemTurnToMoney (int id, IngameItem.ItType item) {
        DoPanelTurnToItem(id, item);
    }


    private void OnMonsterTurnToMoney (int id, IngameItem.ItType item) {
        DoPanelTurnToItem(id, item);
    }

    /// <summary>
    /// Reinitialises the existing panel with the item in place, so the panel keeps its slot in the
    /// list.
    /// </summary>
    private void DoPanelTurnToItem (int panelId, IngameItem.ItType item) {
        var panel = panels.First(p => p.Id == panelId);
        panel.Init (item);
        panel.LongPressFeedback();
    }


    private void OnMonsterAttacked (int id, int damage, bool isCrit, bool isMiss) {
		var panel = panels.First (p => p.Id == id);

		// The panel position plus the icon offset gives the icon's position in the panels' shared
		// local space, which is where the damage number spawns.
		float x = panel.transform.localPosition.x + panel.contentIcon.transform.localPosition.x;
		float y = panel.transform.localPosition.y + panel.contentIcon.transform.localPosition.y;
		FlyingObjsManager.Instance.SpawnText (new Vector3 (x, y, 0), damage, isCrit, isMiss);
        panel.PlayMonsterAnimation ();
    }

    private void OnSkillCooldownUpdated () {

		// The fill rises as the cooldown falls. For example, a cooldown of 3 out of 4 gives 1 -
		// 0.75 = 0.25, and a cooldown of 0 fills the image.
		float amount = (1 - (float)raidData.CurrentSkillCooldown / raidData.MaxSkillCooldown);
		perk.DOFillAmount (amount, 0.2f).SetDelay (0.1f).SetEase (Ease.OutBack);

        if (raidData.CanUsePerk) {
			// Killing the old loop first keeps two yoyo fades from competing over the border
			// alpha. The border then restarts from transparent and pulses without end.
			if (perkTweener != null) perkTweener.Kill ();
            perkBorder.color = new Color(1, 1, 1, 0);
			// SetTarget(gameObject) ties the tween to this object, so the DOTween.Kill in
			// CommonScreen.OnDestroy also stops it.
			perkTweener = perkBorder.DOFade (1, 0.35f).SetLoops(-1, LoopType.Yoyo).OnKill(() => { perkTweener = null; }).SetTarget (gameObject);
		} else {
			if (perkTweener != null) perkTweener.Kill ();
			perkBorder.color = new Color(1, 1, 1, 0);
		}
	}

    private void OnMonsterRemoved (int id) {
        var panel = panels.First(p => p.Id == id);
        // The monster type is read from the panel before RemovePanel takes the panel out of the
        // list.
        SoundManager.Instance.MonsterDead(Monster.GetFamily (panel.MonsterType));
        RemovePanel(id);
    }

    private void OnMonsterHealthUpdated (int id, int currentHealth, int maxHealth) {
        var panel = panels.First(p => p.Id == id);
        // The bar gets the ratio of current to max health; for example, 30 of 120 gives 0.25.
        panel.SetHealthBar((float) currentHealth / maxHealth);
    }

    private void OnMonsterTurnedIntoCorpse (int id) {
        var panel = panels.First(p => p.Id == id);
        SoundManager.Instance.MonsterDead(Monster.GetFamily (panel.MonsterType));
        panel.InitCorpse();
    }

    private void OnCorpseRemoved (int id) {
        var panel = panels.First(p => p.Id == id);

        float x = panel.transform.localPosition.x + panel.contentIcon.transform.localPosition.x;
        float y = panel.transform.localPosition.y + panel.contentIcon.transform.localPosition.y;
        // Places the blood burst at the corpse icon; Clear discards any particles left from an
        // earlier burst before it plays again.
        bloodParticleSystem.transform.localPosition = new Vector3(x, y);
        bloodParticleSystem.Clear();
        bloodParticleSystem.Play();

        SoundManager.Instance.SearchItem();

        RemovePanel(id);
    }

    /// <summary>
    /// New panels go to the end of the list, so they slide to the slot after the last panel.
    /// </summary>
    private void OnMonsterAdded (int id, Monster.MnType monsterType) {
        var panel = InitPanel(id);
        panel.Init(monsterType);
    }

    private void OnItemAdded (int id, IngameItem.ItType itemType) {
        var panel = InitPanel(id);
        panel.Init(itemType);
    }

    private void OnItemGainedAndRemoved (int id, IngameItem.ItType itemType) {
        var panel = panels.First(p => p.Id == id);
        // Item data is looked up by type; First throws if the item list has no match.
        var item = Items.Instance.GetAll().First(i => i.Type == itemType);
        var kind = IngameItem.GetItemKind(itemType);

        float x = panel.transform.localPosition.x + panel.contentIcon.transform.localPosition.x;
        float y = panel.transform.localPosition.y + panel.contentIcon.transform.localPosition.y;
        // The flight target stays at zero for every item kind except medkits.
        var canvasTargetPos = Vector2.zero;

        var canvas = SharedPanel.Canvas;

        if (kind == IngameItem.ItKind.Medkit) {
            // For a medkit, the merc icon's world position becomes a screen point 5 pixels lower
            // and then a local point on the canvas, so the medkit flies toward the hero.
            Vector2 heroScreenPos = canvas.worldCamera.WorldToScreenPoint (mercIcon.transform.position) + Vector3.down * 5f;
            RectTransformUtility.ScreenPointToLocalPointInRectangle (canvas.GetComponent<RectTransform> (), heroScreenPos, canvas.worldCamera, out canvasTargetPos);
        }

        FlyingObjsManager.Instance.SpawnInGame(kind, item.Type, new Vector2(x, y), canvasTargetPos);

        if (kind == IngameItem.ItKind.Ammo) {
            // Extra ammo visuals spawn only when the ammo type matches the ammo type of the
            // current merc's weapon.
            if (Singleton<GlobalInventory>.Instance.GetActualWeaponNew (raidData.CurrentMerc).AmmoType == item.GetAmmoType ()) {
                FlyingObjsManager.Instance.SpawnAmmos(Singleton<Items>.Instance.GetAmmoValue(item.Type), new Vector2(x, y), canvasTargetPos, item.GetAmmoType());
            }
        }

        weaponPanel.UpdateAmmo();
        SoundManager.Instance.ButtonClick();
        RemovePanel(id);
    }

    private void OnMonsterWhiteBarUpdated (int id, int damage, int maxHealth) {
        var panel = panels.First(p => p.Id == id);
        panel.SetWhiteBar((float) damage / maxHealth);
    }

    private void OnPlayerHealthUpdated (int currentHealth, int maxHealth, bool useVisualEffects) {
        nymericHeroHealth.text = currentHealth.ToString ();
        // The bar width is 46 times the health fraction; for example, 50 of 100 health gives 23
        // units. The height is kept as it is.
        heroHealthBar.rectTransform.sizeDelta = new Vector2(46f * ((float) currentHealth / maxHealth), (heroHealthBar.rectTransform.sizeDelta.y));
        float bloodFadeAlpha = (float) currentHealth / maxHealth;
        // The red overlay shows only at or below 20% health. At 20% its alpha is 0.6, at 10% it is
        // 0.7 and at 0 it is 0.8; above 20% it is hidden.
        bloodFade.color = new Color(1, 1, 1, bloodFadeAlpha > 0.2f ? 0 : 0.8f - bloodFadeAlpha);

        // When set, shows a heal label at a fixed position and plays the medkit sound.
        if (useVisualEffects) {
            FxLabelManager.Instance.ShowHeal (-103, -56);
            SoundManager.Instance.UseMedkit ();
        }
    }

    private void OnPlayerPoisonLevelChanged (int poisonLevel, int maxHealth) {
        heroPoisonBar.rectTransform.sizeDelta = new Vector2(46f * ((float) poisonLevel / maxHealth), (heroPoisonBar.rectTransform.sizeDelta.y));
    }

    private void OnPlayerWhiteBarUpdated (int damage, int maxHealth) {
        // The lost share of 46 units; for example, 10 damage against 100 max health gives 4.6.
        var deltaWidth = 46f * ((float) damage / maxHealth);
        var rt = heroHealthWhiteBar.GetComponent<RectTransform>();
        // The white bar jumps right by half the lost width and grows by half of it. Both then
        // tween to x 0 and the full lost width over 0.25 s after a 0.1 s delay. Killing the tweens
        // on rt first stops the previous hit's animation, and both tweens use rt as their target.
        rt.anchoredPosition += Vector2.right * deltaWidth / 2;
        DOTween.Kill(rt);
        rt.DOAnchorPosX(0, 0.25f).SetTarget(rt).SetDelay(0.1f);

        heroHealthWhiteBar.Width += deltaWidth/2;
        DOTween.To(() => heroHealthWhiteBar.Width, w => heroHealthWhiteBar.Width = w, deltaWidth, 0.25f).SetTarget (rt).SetDelay (0.1f);
    }

    private void OnPlayerCritAttacked (int id, int damage) {
        var panel = panels.First(p => p.Id == id);
        SoundManager.Instance.CritAttack ();
        // Crit and miss labels use only the panel's y position.
        FxLabelManager.Instance.ShowCrit (panel.transform.localPosition.y);
    }

	private void OnSkillRepeated () {
		FxLabelManager.Instance.ShowSkillRepeat (perkBackground.transform.localPosition);
	}

    private void OnPlayerAttacked (Weapon.WpType weaponType) { }

    private void OnPlayerMissed (int id) {
        var panel = panels.First(p => p.Id == id);
        SoundManager.Instance.MissAttack ();
        FxLabelManager.Instance.ShowMiss (panel.transform.localPosition.y);
    }

    private void OnPlayerEmptyAttacked () {
        SoundManager.Instance.EmptyAttack ();
    }

    private void OnMonsterHealed (int id) {
        var panel = panels.First(p => p.Id == id);
        // Heals and life steal use the same heal label at the panel's y with x at -61.
        FxLabelManager.Instance.ShowHeal (panel.transform.localPosition.y, -61);
    }

    private void OnMonsterStoleLife (int id) {
        var panel = panels.First(p => p.Id == id);
        FxLabelManager.Instance.ShowHeal (panel.transform.localPosition.y, -61);
    }

    private void OnMonsterUsedAbility (int id, Monster.AbilityType ability) {
        var panel = panels.First(p => p.Id == id);
        panel.BlickAbility(ability);
    }

    private void OnMonsterRessurected (int id) {
        var panel = panels.First(p => p.Id == id);
        // Reinitialises the same panel with its id and then with a monster type, so the panel
        // keeps its slot while its content is reset.
        panel.Init (id);
        panel.Init (panel.MonsterType);
        panel.LongPressFeedback();
    }

    private void OnMonsterMutatedToDoubleShell (int id, Monster.MnType secondShell) {
        var panel = panels.First (p => p.Id == id);
        panel.Init (id);
        panel.Init (secondShell);
        panel.LongPressFeedback ();
    }

    private void OnFreezePlayerWeapon () {
        weaponPanel.UpdateFreezeState();
    }

    private void OnMonsterAllAbilitiesRemoved (int id) {
        var panel = panels.First (p => p.Id == id);
        panel.RemoveAbilities ();
        panel.LongPressFeedback ();
    }

	private void OnMonsterFreezed (int id, bool isFreezed) {
		var panel = panels.First (p => p.Id == id);
		panel.SetFreeze(isFreezed);
		panel.LongPressFeedback ();
	}

    private void PanelPressed (int id, BattlePanel panel) {
        OnPanelPressed(id);
    }

    /// <summary>
    /// Opens the info menu for the first catalogue monster of this panel's type and passes the
    /// current level number.
    /// </summary>
    private void ContentIconPressed(int id, BattlePanel panel) {
        var monsterInfoMenu = menuManager.OpenMenu<MonsterInfoMenu> () as MonsterInfoMenu;
        monsterInfoMenu.monster = Monsters.Instance.GetAll().First(m => m.Type == panel.MonsterType);
        monsterInfoMenu.LevelNumber = raidData.LevelNumber;
    }

    #endregion

    #region Panel things

    /// <summary>
    /// Order matters here: the panel is added to the list before MovePanel, so IndexOf returns its
    /// slot, which is the last one.
    /// </summary>
    private BattlePanel InitPanel (int id) {
        var panel = SpawnPanel();
        panels.Add(panel);
        panel.Init(id);
        SubscribeToPanel(panel);
        MovePanel(panel);
        return panel;
    }

    private BattlePanel SpawnPanel () {
        var panel = battlePanelObjectPool.Get().GetComponent<BattlePanel>();

        // Spawn y is one PanelHeight above upperPanelY, or one above the last panel if that is
        // higher. For example, upper 100 with the last panel at 180 gives 213.
        var panelY = upperPanelY + PanelHeight;
        if (panels.Count > 0) {
            panelY = Mathf.Max(panelY, panels[panels.Count - 1].transform.localPosition.y + PanelHeight); 
        }

        // Passing false keeps local values, so the next line sets the position inside
        // panelsParent.
        panel.transform.SetParent(panelsParent, false);
        panel.transform.localPosition = new Vector3(0, panelY, 0);
        return panel;
    }

    private void SubscribeToPanel (BattlePanel panel) {
        panel.OnPanelPressed += PanelPressed;
        panel.OnContentIconPressed += ContentIconPressed;
        panel.OnCompleteRemoving += PanelCompleteRemoving;
    }

    private void MovePanel (BattlePanel panel) {
        panel.Move (GetFinalPos (panel).y);
    }

    private Vector3 GetFinalPos (BattlePanel panel) {
        // Slot y comes from the list index; for example, with lowerPanelY at 0, index 2 gives 33 *
        // 2 + 16.5 = 82.5.
        return new Vector3(0f, lowerPanelY + (PanelHeight * panels.IndexOf(panel) + 16.5f), 0f);
    }

    /// <summary>
    /// Unhooks the press events and takes the panel out of the list at once, so later lookups and
    /// slot indices skip it. OnCompleteRemoving stays attached until the removal finishes.
    /// </summary>
    private void RemovePanel (int id) {
        var panel = panels.First(p => p.Id == id);
        panel.OnPanelPressed -= PanelPressed;
        panel.OnContentIconPressed -= ContentIconPressed;
        panels.RemoveAt(panels.IndexOf(panel));
        panel.Remove();
    }

    /// <summary>
    /// When removal completes, the panel returns to the pool and each remaining panel moves to the
    /// slot for its new index, closing the gap.
    /// </summary>
    private void PanelCompleteRemoving (BattlePanel panel) {
        panel.OnCompleteRemoving -= PanelCompleteRemoving;
        battlePanelObjectPool.ReturnObject(panel.gameObject);
        foreach (var panelItem in panels) {
            MovePanel(panelItem);
        }
    }

    #endregion
}
}
