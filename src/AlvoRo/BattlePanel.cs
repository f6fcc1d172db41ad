/*
 * Drives one pooled battle-grid panel that can show a monster, a corpse or an item. Init(int) sets
 * the id and resets the panel through PrepareForNextUse. One of the content initializers then
 * fills in the icon, caption, background and bars. A pointer press plays the scale feedback and
 * raises OnPanelPressed with the id, unless removal is running; Remove flashes and collapses the
 * panel, then raises OnCompleteRemoving. Health changes go through SetHealthBar and then
 * SetWhiteBar, which share lastDelta. Tweens target the game object so OnDisable can kill them
 * together, while the two reusable sequences live until OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using DG.Tweening;

namespace AlvoRo
{
	public class BattlePanel : MonoBehaviour, IPointerDownHandler
	{
		/// <summary>
		/// Empty default handlers let the events be raised without null checks.
		/// </summary>
		public event System.Action<int, BattlePanel> OnPanelPressed = (a, b) => { };
		public event System.Action<int, BattlePanel> OnContentIconPressed = (a, b) => { };
		public event System.Action<BattlePanel> OnCompleteRemoving = (a) => { };

		public int Id { get; private set; }

		public Monster.MnType MonsterType { get; private set; }

		public Image contentIcon;
		/// <summary>
		/// Lowercased monster type name, or empty for corpse and item panels; PlayMonsterAnimation
		/// treats empty as nothing to animate.
		/// </summary>
		string keyword = "";

		[SerializeField] Image background;
		[SerializeField] Image whitefade;
		[SerializeField] Text caption;
		[SerializeField] Image bar;
		[SerializeField] Image filledHealthBar;

		[SerializeField] NymericBar nymericBar;
		[SerializeField] WhiteBar whiteBar;
		
		[SerializeField] GameObject shieldsParent;
		[SerializeField] Image[] shields;
		[SerializeField] Image shieldBlick;
		[SerializeField] Image frozenIcon;

		[SerializeField] SpriteHolder monsterSpHolder;
		[SerializeField] MonsterAnimation monsterAnimation;
		[SerializeField] SpriteHolder corpseSpHolder;
		[SerializeField] SpriteHolder itemSpHolder;
		[SerializeField] SpriteHolder abilitySpHolder;
		[SerializeField] SpriteHolder panelsSpHolder;

		[SerializeField] Button contentButton;
		
		Sequence whiteBlickSequence;
		Sequence feedbackSequence;
		Tweener blickTweener;
		Tweener shieldBlickTweener;
		Tweener moveTweener;

		/// <summary>
		/// Set while ProcessRemove runs and cleared by PrepareForNextUse; it blocks presses on a
		/// panel that is being removed.
		/// </summary>
		bool isRemoving;

		MonsterAnimation ma;
		float prevHelthBarWidth;
		/// <summary>
		/// Width the health bar lost in the last SetHealthBar call (old minus new); SetWhiteBar
		/// uses it and resets it to 0.
		/// </summary>
		float lastDelta;
		

		/// <summary>
		/// Runs before a content Init so the panel starts from the neutral pooled state.
		/// </summary>
		public void Init(int id)
		{
			this.Id = id;
			PrepareForNextUse();
		}

		void Start()
		{
			// Content button clicks are forwarded with the panel id through OnContentIconPressed.
			this.contentButton.onClick.AddListener(this.OnContentButtonClicked);

			// Kept alive and paused so the same sequence can be restarted on every long press
			// instead of being rebuilt.
			// No target: OnDisable kills tweens by target, and this sequence is killed only in
			// OnDestroy, so a pooled panel keeps it.
			this.whiteBlickSequence = DOTween.Sequence().Pause().SetAutoKill(false);
			this.whiteBlickSequence.Append(this.whitefade.DOColor(new Color(1, 1, 1, 1), 0.08f).SetLoops(2, LoopType.Yoyo).SetTarget(this.gameObject));
			
			this.feedbackSequence = DOTween.Sequence().SetAutoKill(false).Pause();
			this.feedbackSequence.Append(this.transform.DOScale(0.9f, 0.125f).SetTarget(this.gameObject)); // 0.125
			this.feedbackSequence.Append(this.transform.DOScale(1.05f, 0.09f).SetTarget(this.gameObject)); // 0.125 + 0.09
			this.feedbackSequence.Append(this.transform.DOScale(1f, 0.05f).SetTarget(this.gameObject)); // 0.125 + 0.09 + 0.05
		}

		void OnContentButtonClicked()
		{
			this.OnContentIconPressed(this.Id, this);
		}

		public void Init(Monster.MnType monsterType)
		{
			this.MonsterType = monsterType;
			// First throws if no registered monster has this type. The lowercased type name keys
			// the sprite, animation and localization lookups.
			var monster = Singleton<Monsters>.Instance.GetAll().First(m => m.Type == monsterType);
			var key = monster.Type.ToString().ToLower();
			this.keyword = key;
            
			this.bar.gameObject.SetActive(true);

			this.contentIcon.sprite = this.monsterSpHolder.GetSprite("unit_" + key);
			this.contentIcon.enabled = true;
			// Monster art sits 3 units up, while item art uses 0.
			this.contentIcon.transform.localPosition = new Vector3(this.contentIcon.transform.localPosition.x, 3f, 0);
			this.contentIcon.SetNativeSize();

			if (this.monsterAnimation != null)
			{
				this.monsterAnimation.gameObject.SetActive(true);
				this.monsterAnimation.SetKeyword(keyword);
				// The animation image stays hidden until PlayMonsterAnimation swaps it in for the
				// static icon.
				this.monsterAnimation.image.enabled = false;
			}
			
			this.caption.text = Singleton<LocalizationManager>.Instance.Get("monster." + key);

            for (int i = 0; i < this.shields.Length; i++)
                this.shields[i].gameObject.SetActive(false);
            
			this.shieldsParent.gameObject.SetActive(true);
			int index = 0;

			// Each ability fills the next shield slot in order, with its icon named after the
			// lowercased ability, which BlickAbility later matches against.
			foreach (Monster.AbilityType ability in monster.Abilities)
			{
				this.shields[index].gameObject.SetActive(true);
				this.shields[index++].sprite = this.abilitySpHolder.GetSprite("icon_ability_" + ability.ToString().ToLower());
			}
			
			// Each later check overwrites the earlier one, so when several flags hold the last
			// match wins: minion spawner, then double shell, then resurrect, then freeze, then
			// poison, then the plain background.
			this.background.sprite = this.panelsSpHolder.GetSprite("battlepanel_monster");
			if (monster.HasPoisonousAttacks)
				this.background.sprite = this.panelsSpHolder.GetSprite("battlepanel_poisonmonster");
			if (monster.CanFreezeWeapon)
				this.background.sprite = this.panelsSpHolder.GetSprite("battlepanel_freezemonster");
			if (monster.CanRessurectAllies)
				this.background.sprite = this.panelsSpHolder.GetSprite("battlepanel_ressurectmonster");
            if (monster.IsDoubleShell)
    			this.background.sprite = this.panelsSpHolder.GetSprite("battlepanel_doubleshellmonster");
            if (monster.CanSpawnMinions)
    			this.background.sprite = this.panelsSpHolder.GetSprite("battlepanel_minionspawnermonster");
		}

		public void InitCorpse()
		{
			this.bar.gameObject.SetActive(false);
			this.background.sprite = this.panelsSpHolder.GetSprite("battlepanel_corpse");
			this.keyword = "";
			RemoveMonsterAnimation();

			// Range with int bounds excludes the upper bound, so one of corpse1 to corpse7 is
			// picked.
			this.contentIcon.sprite = this.corpseSpHolder.GetSprite("corpse" + UnityEngine.Random.Range(1, 8));
			this.contentIcon.transform.localPosition = new Vector3(this.contentIcon.transform.localPosition.x, 3f, 0);
			this.contentIcon.SetNativeSize();
            
            foreach (var shield in this.shields)
                shield.gameObject.SetActive(false);
            
			this.caption.text = Singleton<LocalizationManager>.Instance.Get("item.corpse");
		}

		public void Init(IngameItem.ItType itemType)
		{
			var item = Singleton<Items>.Instance.GetAll().First(i => i.Type == itemType);
			var itemKind = IngameItem.GetItemKind(item.Type);
			var key = itemType.ToString().ToLower();

			// Item panels have no content button; PrepareForNextUse turns it back on for the next
			// use.
			this.contentButton.gameObject.SetActive(false);

			foreach (var shield in this.shields)
				shield.gameObject.SetActive(false);

			this.keyword = "";
			RemoveMonsterAnimation();

			this.contentIcon.sprite = this.itemSpHolder.GetSprite("item_" + key);
			this.contentIcon.transform.localPosition = new Vector3(this.contentIcon.transform.localPosition.x, 0, 0);
			this.contentIcon.SetNativeSize();
			
			// Only these four kinds set the background and the numeric bar.
			switch (itemKind)
			{
				case IngameItem.ItKind.Ammo:
					this.background.sprite = this.panelsSpHolder.GetSprite("battlepanel_ammo");
					this.nymericBar.gameObject.SetActive(true);
					this.nymericBar.Init("icon_ammo_" + item.GetAmmoType().ToString().ToLower(), Singleton<Items>.Instance.GetAmmoValue(item.Type).ToString(), new Color(1, 1, 1));
					break;
				
				case IngameItem.ItKind.Medkit:
					this.background.sprite = this.panelsSpHolder.GetSprite("battlepanel_medkit");
					this.nymericBar.gameObject.SetActive(true);
					this.nymericBar.Init("icon_health", "+" + Singleton<Items>.Instance.GetHealValue(item.Type), new Color(0.72f, 0.97f, 0.09f));
					break;
				
				case IngameItem.ItKind.Credits:
					this.background.sprite = this.panelsSpHolder.GetSprite("battlepanel_credits");
					this.nymericBar.gameObject.SetActive(true);
					this.nymericBar.Init("icon_credits", Singleton<Items>.Instance.GetMoneyValue(item.Type).ToString(), new Color(1, 1, 1));
					break;
			
				case IngameItem.ItKind.Dna:
					var dnaValue = 1;
					// The DNA amount is the last character of the key: a key ending in 3 gives 3,
					// and a non-digit ending gives 0, since TryParse writes 0 on failure.
					int.TryParse(key.LastOrDefault().ToString(), out dnaValue);
					this.nymericBar.gameObject.SetActive(true);
					this.nymericBar.Init("icon_dna", dnaValue, new Color(1, 1, 1));
					this.background.sprite = this.panelsSpHolder.GetSprite("battlepanel_ammo");
					this.caption.text = Singleton<LocalizationManager>.Instance.Get("item.dna");
					// Returns early so the generic item caption below does not replace the DNA
					// caption.
					return;
			}

			this.caption.text = Singleton<LocalizationManager>.Instance.Get("item." + key);
		}

		public void Move(float y)
		{
			// Killing the running move lets a new target take over mid-flight. OnKill clears the
			// field when the tween is killed, or when it completes and is auto-killed.
			if (this.moveTweener != null)
				this.moveTweener.Kill();
			this.moveTweener = this.transform
				.DOLocalMoveY(y, 0.8f)
				.OnKill(() => this.moveTweener = null)
				.SetTarget(this.gameObject);
		}

		public void PlayMonsterAnimation()
		{
			if (this.monsterAnimation == null)
				return;

			// Corpse and item panels have an empty keyword and no animation to play.
			if (this.keyword == "")
				return;

			this.monsterAnimation.image.color = Color.white;
			this.showContentIcon = false;
			// When the animation ends, the static icon comes back.
			this.monsterAnimation.Play(1, () => { 

				RemoveMonsterAnimation();
			});
		}

		/// <summary>
		/// Write-only switch that keeps the static icon and the animation image mutually exclusive.
		/// </summary>
		bool showContentIcon
		{
			set
			{ 
				this.contentIcon.enabled = value;
				if (this.monsterAnimation != null)
					this.monsterAnimation.image.enabled = !value;
			}
		}

		public void RemoveMonsterAnimation()
		{
			this.showContentIcon = true;
		}

		IEnumerator changeAnimation()
		{
			this.showContentIcon = false;
			// Three on/off blinks that speed up: each half lasts 0.06, then 0.05, then 0.04
			// seconds.
			for (int i = 1; i <= 3; i++)
			{
				this.showContentIcon = true;
				yield return new WaitForSeconds(0.07f - i / 100f);
				this.showContentIcon = false;
				yield return new WaitForSeconds(0.07f - i / 100f);
			}
			
			this.showContentIcon = true;
		}

		public void SetHealthBar(float value, float delta = 0)
		{
			// The full bar is 46 units wide, so value is a 0 to 1 fraction; 0.5 gives 23.
			float maxWidth = 46 * value;
			
			// Records the shrink only when the width changes, so 46 to 23 stores 23, while an
			// equal width leaves the previous lastDelta.
			if (this.filledHealthBar.rectTransform.sizeDelta.x != maxWidth)
			{
				this.lastDelta = this.filledHealthBar.rectTransform.sizeDelta.x - maxWidth;
            }

			this.filledHealthBar.rectTransform.sizeDelta = new Vector2(maxWidth, this.filledHealthBar.rectTransform.sizeDelta.y);
		}

		public void SetWhiteBar(float value)
		{
			float maxWidth = 46 * value;
			// Reads the health width SetHealthBar already set, so that call must come first for
			// lastDelta to carry the shrink.
			float oldGrayBarWidth = this.filledHealthBar.rectTransform.sizeDelta.x;
			// The white bar never ends up wider than the remaining health bar.
			if (maxWidth > oldGrayBarWidth)
				maxWidth = oldGrayBarWidth;

			
			RectTransform rect = this.whiteBar.GetComponent<RectTransform>();
			// Half the shrink is added to both position and width before both are tweened back; a
			// lastDelta of 23 shifts the bar right and widens it by 11.5.
			rect.anchoredPosition += Vector2.right * Mathf.Abs(this.lastDelta) / 2f;
			this.whiteBar.Width += Mathf.Abs(this.lastDelta) / 2f;

	
			// Negative when the white width exceeds the health width plus the bar's offset; the
			// bar is then pushed right by that amount.
			float delta = oldGrayBarWidth - this.whiteBar.Width + rect.anchoredPosition.x;
			if (delta < 0)
				rect.anchoredPosition += Vector2.right * Mathf.Abs(delta);

			// Both tweens target the RectTransform, so this cancels any half-finished drain before
			// a new 0.15-second one runs toward x 0 and maxWidth.
			DOTween.Kill(rect, false);
			rect.DOAnchorPosX(0, 0.15f).SetTarget(rect);
			DOTween.To(() => this.whiteBar.Width, w => this.whiteBar.Width = w, maxWidth, 0.15f).SetTarget(rect);
            // Cleared so a later call without a new shrink does not shift the bar again.
            this.lastDelta = 0;
		}

		public void RemoveAbilities()
		{
			this.shieldsParent.gameObject.SetActive(false);
		}

		public void SetFreeze(bool active)
		{
			this.frozenIcon.gameObject.SetActive(active);
			if (this.monsterAnimation != null)
            {
				// A frozen monster always shows its static icon, with the animation hidden; so does a
				// thawed one until its next animation plays.
				this.monsterAnimation.image.enabled = false;
				this.contentIcon.enabled = true;
			}
		}

		public void BlickAbility(Monster.AbilityType ability)
		{
			if (this.shieldBlickTweener != null)
				this.shieldBlickTweener.Kill();

			foreach (var image in this.shields)
			{
				// Matches the sprite name that Init(MnType) assigned; with no match the blick
				// stays under its previous parent.
				if (image.sprite.name == "icon_ability_" + ability.ToString().ToLower())
				{
					this.shieldBlick.transform.SetParent(image.transform, false);
					this.shieldBlick.transform.localPosition = new Vector3(0, 0, 0);
					break;
				}
			}

			// Starts transparent, then yoyos to opaque and back at 0.2 seconds each way.
			this.shieldBlick.color = new Color(1, 1, 1, 0);
			this.shieldBlickTweener = this.shieldBlick.DOColor(new Color(1, 1, 1, 1), 0.2f).SetLoops(2, LoopType.Yoyo)
                .OnKill(() => this.shieldBlickTweener = null)
				.SetTarget(this.gameObject);
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			// Presses during ProcessRemove are ignored.
			if (this.isRemoving)
				return;
			PressFeedback();
			this.OnPanelPressed(this.Id, this);
		}
		
		public void PressFeedback()
		{
			this.feedbackSequence.Restart();
		}

		public void LongPressFeedback()
		{
			this.whiteBlickSequence.Restart();
		}

		public void Remove()
		{
			StartCoroutine(ProcessRemove());
		}

		IEnumerator ProcessRemove()
		{
			this.isRemoving = true;

			if (this.blickTweener != null)
				this.blickTweener.Kill();

			// Pausing the long-press flash keeps it from fighting this fade over the same image
			// color.
			this.whiteBlickSequence.Pause();
			this.whitefade.color = new Color(1, 1, 1, 0);
			this.blickTweener = this.whitefade.DOColor(new Color(1, 1, 1, 1), 0.08f)
				.OnKill(() => this.blickTweener = null)
				.SetTarget(this.gameObject);
			yield return this.blickTweener.WaitForCompletion();

			// Scale is reset first because the press feedback may have left it mid-tween.
			this.transform.localScale = new Vector3(1, 1, 1);
			this.blickTweener = this.transform.DOScaleY(0, 0.13f)
				.OnKill(() => this.blickTweener = null)
				.SetTarget(this.gameObject);

			yield return this.blickTweener.WaitForCompletion();

			// Raised only after both steps finish, 0.08 plus 0.13 seconds.
			this.OnCompleteRemoving(this);
		}

		public void PrepareForNextUse()
		{
			if (this.blickTweener != null)
				this.blickTweener.Kill();
            
			// Hides the freeze icon and restores the static content icon.
			SetFreeze(false);
			this.contentButton.gameObject.SetActive(true);
			this.bar.gameObject.SetActive(false);
			this.nymericBar.gameObject.SetActive(false);
			this.transform.localScale = new Vector3(1, 1, 1);
			this.whitefade.color = new Color(1, 1, 1, 0);
			
			for (int i = 0; i < this.shields.Length; i++)
				this.shields[i].gameObject.SetActive(false);

			// Cleared last, once the panel is back to its neutral look, so it can be pressed
			// again.
			this.isRemoving = false;
		}

		void OnDisable()
		{
			// Kills tweens targeted at the game object, such as moves and blicks, without
			// completing them.
			DOTween.Kill(this.gameObject, false);
		}

		void OnDestroy()
		{
			// Kept apart because the auto-kill-off sequences are only killed here.
			if (this.whiteBlickSequence != null)
				this.whiteBlickSequence.Kill();
			if (this.feedbackSequence != null)
				this.feedbackSequence.Kill();

			DOTween.Kill(this.gameObject, false);
		}
	}
}
