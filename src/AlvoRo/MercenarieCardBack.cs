/*
 * Shows a mercenary's stats card. Init fills six labelled rows with the current values, and also
 * with next-level values when the unit is below MaxLevel and has enough experience, which enables
 * the upgrade button. Start fades and scales the card in, then loads the perk prefab and spawns
 * two perk lines; close plays the reverse and destroys the object. Upgrading takes two presses:
 * the first shows the cost, and the second pays if credits suffice, updates death timers, level,
 * experience, quests and saves, then re-runs Init with the next level. Every tween targets
 * gameObject, so one DOTween.Kill stops them all.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace AlvoRo
{
	public class MercenarieCardBack : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler {
        [SerializeField] Image cover;
        [SerializeField] Image bg;
        [SerializeField] Text caption;        
        [SerializeField] Text currentRankText;

        [SerializeField] TitleDoubleValue rankTitle;
        [SerializeField] TitleDoubleValue healthTitle;
        [SerializeField] TitleDoubleValue weaponTitle;
        [SerializeField] TitleDoubleValue axeTitle;
        [SerializeField] TitleDoubleValue abilityTitle;
        [SerializeField] TitleDoubleValue respawnTitle;

        [SerializeField] SpriteHolder ranksHolder;
        [SerializeField] SpriteHolder spriteHolder;
        [SerializeField] Image currentRankImage;
        [SerializeField] Image nextRankImage;

        [SerializeField] RectTransform decor1;
        [SerializeField] RectTransform decor2;
        [SerializeField] RectTransform holder;
        [SerializeField] UpgradeButton button;

        /// <summary>
        /// Button caption saved on entering upgrade mode and restored after paying.
        /// </summary>
        string beforeUpgradeText = "";

        /// <summary>
        /// Found by GetComponentsInChildren in hierarchy order; Init indexes 0 to 5 as rank,
        /// health, weapon bonus, axe damage, ability cooldown and respawn, so the card needs at
        /// least six such children in that order.
        /// </summary>
        private TitleDoubleValue[] lines;
        private List<PerkLine> perkLines;
        /// <summary>
        /// Invoked with the next-level data after a successful purchase.
        /// </summary>
        public Action<Mercenarie> upgraded;		

		private Mercenarie currentMercenarie;
        /// <summary>
        /// Null unless Init found the unit ready to upgrade.
        /// </summary>
        private Mercenarie nextLevelMersenarie;
        public int index;
        private RectTransform rectT;
        public Action clickAction;
        public Action closeAction;

        RectTransform coverRect;

        /// <summary>
        /// Static, so every card shares the perk prefab once PreHeat has loaded it.
        /// </summary>
        public static UnityEngine.Object prefab;

        private void Start()
        {
            animate(true, ArsenalCard.rotationTime);
            button.enableIcon(false);
            SharedPanel.Instance.setVisibleForMoneyBars(true, true, 0, false);

            coverRect = cover.GetComponent<RectTransform>();

            // The cover starts 20 units up, the same Y that addPerkLines tweens it to.
            coverRect.anchoredPosition = Vector2.up * 20;
        }

        private void animate(bool toAppear, float delay = 0)
        {
            // Stops any earlier appear or hide tweens so the two cannot run against each other.
            DOTween.Kill(gameObject);

            if (coverRect == null)
            {
                coverRect = cover.GetComponent<RectTransform>(); 
            }

            // Sets alpha to exactly 0 when appearing (adds -a) and to exactly 1 when hiding, so
            // the fade always starts from a known value.
            bg.color += new Color(0f, 0f, 0f, toAppear ? -bg.color.a : 1f - bg.color.a);

            if(toAppear)
            {
                // Appearing starts from zero width at full height, so the X scale tween unfolds
                // the cover into view.
                coverRect.localScale = new Vector3(0f, ArsenalCard.extendedSize, 1);
            }

            bg.DOFade(toAppear ? 1 : 0, ArsenalCard.rotationTime).SetDelay(delay).SetTarget(gameObject);
            coverRect.DOScaleX(toAppear ? ArsenalCard.extendedSize : 0, ArsenalCard.rotationTime).SetDelay(delay).SetTarget(gameObject);
            coverRect.DOScaleY(toAppear ? ArsenalCard.extendedSize : 1, ArsenalCard.rotationTime).SetDelay(delay).SetTarget(gameObject);

            
            if (!toAppear)
            {
                if (perkLines != null)
                foreach (var pl in perkLines)
                {
                    if(pl.isActiveAndEnabled)
                        pl.transform.DOScale(Vector3.zero, 0.25f).SetTarget(gameObject);
                }
            }
            else
            {
                // PreHeat at 0.3s loads the prefab before addPerkLines instantiates it at 0.4s; if
                // the order were swapped, Instantiate would receive a null prefab on first use.
                DOVirtual.DelayedCall(0.3f, PreHeat).SetTarget(gameObject);
                DOVirtual.DelayedCall(0.4f, addPerkLines).SetTarget(gameObject);
            }
        }
        
        private void updateButton()
        {
            // OnEnable calls this before Init has assigned a mercenary, so it returns early in
            // that case.
            if (currentMercenarie == null) return;

            // In upgrade mode the button shows the pay sprite, or turns red when credits are
            // short; outside it shows the upgrade sprite.
            if (!upgradeMode)
            {
                button.setSprite(spriteHolder.GetSprite("upgrade_button"));
            }
            else if (Credits.Instance.Value < currentMercenarie.UpgradeCost)
            {
                button.setSprite(spriteHolder.GetSprite("red_wide_button"));
            }
            else
            {
                button.setSprite(spriteHolder.GetSprite("information_pay_button"));
            }
        }

        public void Init(Mercenarie mercenarie)
		{
            if (rectT == null) rectT = GetComponent<RectTransform>();
			currentMercenarie = mercenarie;

            // Sprite and text keys carry the level, for example level 3 gives "ch_3" and
            // "ui.card.rank3".
            currentRankImage.sprite = ranksHolder.GetSprite("ch_" + mercenarie.Level);
            currentRankText.text = Singleton<LocalizationManager>.Instance.Get("ui.card.rank" + mercenarie.Level);
			caption.text = Singleton<LocalizationManager>.Instance.Get("class."+currentMercenarie.Type.ToString().ToLower());

            lines = transform.GetComponentsInChildren<TitleDoubleValue>();

            string divider = ":";
            lines[0].setTitle = Singleton<LocalizationManager>.Instance.Get("ui.card.rank") + divider;
            lines[1].setTitle = Singleton<LocalizationManager>.Instance.Get("ui.card.health") + divider;
            lines[2].setTitle = Singleton<LocalizationManager>.Instance.Get("ui.card.wbonus") + divider;
            lines[3].setTitle = Singleton<LocalizationManager>.Instance.Get("ui.card.axedmg") + divider;
            lines[4].setTitle = Singleton<LocalizationManager>.Instance.Get("ui.card.abilrest") + divider;
            lines[5].setTitle = Singleton<LocalizationManager>.Instance.Get("ui.card.respawn") + divider;

            lines[0].setCurrent = mercenarie.Level.ToString();
            lines[1].setCurrent = mercenarie.Health.ToString();
            lines[2].setCurrent = mercenarie.BonusDamage.ToString();
            lines[3].setCurrent = mercenarie.AxeDamage.ToString();
            lines[4].setCurrent = mercenarie.SkillCooldown.ToString();
            // Integer division truncates, so 150 seconds shows as 2 minutes.
            int respawnMin = mercenarie.RespawnTime / 60;
            lines[5].setCurrent = respawnMin.ToString() + "<size=5>" + Singleton<LocalizationManager>.Instance.Get("ui.card.minute") + "</size>";

            bool upgradeReady = false;
            nextLevelMersenarie = null;

            // Next-level data is only looked up when an upgrade is possible; otherwise
            // nextLevelMersenarie stays null.
            if (currentMercenarie.Level < Mercenarie.MaxLevel && currentMercenarie.ExpCurrent >= currentMercenarie.ExpToUpgrade)
            {
                upgradeReady = true;
                nextLevelMersenarie = Mercenaries.Instance.GetMercenarieByTypeAndLevel(currentMercenarie.Type, currentMercenarie.Level + 1);

                // The rank row shows a localized label in the next column rather than a number.
                lines[0].setNext = Singleton<LocalizationManager>.Instance.Get("ui.card.nextrank");
                lines[1].setNext = nextLevelMersenarie.Health.ToString();
                lines[2].setNext = nextLevelMersenarie.BonusDamage.ToString();
                lines[3].setNext = nextLevelMersenarie.AxeDamage.ToString();
                lines[4].setNext = nextLevelMersenarie.SkillCooldown.ToString();
                int nextLevelMinRespawn = nextLevelMersenarie.RespawnTime / 60;
                lines[5].setNext = nextLevelMinRespawn.ToString() + "<size=5>" + Singleton<LocalizationManager>.Instance.Get("ui.card.minute") + "</size>";

                nextRankImage.sprite = ranksHolder.GetSprite("ch_" + nextLevelMersenarie.Level);
            }
            else
            {
                // Clears next-level text so values from an earlier Init on this card do not remain
                // visible.
                foreach (var l in lines)
                {
                    l.setNext = "";
                }
            }


            nextRankImage.gameObject.SetActive(upgradeReady);

            // The holder sits at x = 10 when no upgrade is ready and at x = 0 when one is.
            holder.anchoredPosition = Vector2.zero + Vector2.right * 10 * (upgradeReady ? 0 : 1);
            decor2.gameObject.SetActive(upgradeReady);
            // decor1 keeps its X when an upgrade is ready and is set to 0 otherwise.
            decor1.anchoredPosition = new Vector2(decor1.anchoredPosition.x * (upgradeReady ? 1 : 0), decor1.anchoredPosition.y);

            if (!upgradeReady)
            {
                // Without a next column, the respawn row's current value is widened.
                lines[5].extendCurrent();
            }

            button.setSprite(spriteHolder.GetSprite(upgradeReady ? "upgrade_button" : "inactive_button"));
            button.GetComponent<Button>().interactable = upgradeReady;
            
        }
        /// <summary>
        /// Write-only; toggles whether the cover image receives raycasts.
        /// </summary>
        public bool touchable
        {
            set
            {
                cover.raycastTarget = value;
            }
        }


        void PreHeat()
        {
            if(prefab == null)
                prefab = Resources.Load("Prefabs/PerkLine");            
        }

        private void addPerkLines()
        {
            // Destroys perk lines from an earlier appear so repeated calls do not stack them.
            if (perkLines != null)
                foreach (var pl in perkLines)
                {
                    Destroy(pl.gameObject);
                }

            perkLines = new List<PerkLine>();
            
            // This local shadows the coverRect field but refers to the same component.
            var coverRect = cover.GetComponent<RectTransform>();


            // Runs for i = 1 and 2, giving sprites and keys such as "perk_<type>1" and
            // "perk_<type>2".
            for (int i=1; i<3; ++i)
            {
                var pl = Instantiate(prefab) as GameObject;
                pl.transform.SetParent(transform);
                var plScript = pl.GetComponent<PerkLine>();
                perkLines.Add(plScript);

                var plRect = pl.GetComponent<RectTransform>();
                plRect.localScale = Vector3.one;

                // For i = 1 the line starts at y = -225 and slides to -85; for i = 2 it starts at
                // -255 and slides to -115, 0.1s later.
                var moveY = Vector2.down * (55 + i*30);
                plRect.anchoredPosition = moveY + Vector2.down * 140;
                plRect.DOLocalMove(moveY, 0.25f).SetDelay(0.1f*i).SetTarget(gameObject);

                plScript.setSpriteName("perk_" + currentMercenarie.Type.ToString().ToLower() + i);
                plScript.setDesc(Singleton<LocalizationManager>.Instance.Get("perk."+currentMercenarie.Type.ToString().ToLower()+i+".desc"));
            }

            coverRect.DOAnchorPosY(20, ArsenalCard.rotationTime).SetTarget(gameObject);
        }



        public void OnPointerDown(PointerEventData data)
		{
		}

		public void OnPointerUp(PointerEventData data)
		{
		}

		/// <summary>
		/// Any click on the card closes it.
		/// </summary>
		public void OnPointerClick(PointerEventData data)
		{
			close();
		}

        /// <summary>
        /// False means the next press enters the pay step; true means the next press tries to pay.
        /// </summary>
        bool upgradeMode = false;
        public void UpgradeButtonPressed()
        {
            if(!upgradeMode)
            {
                upgradeMode = true;
                // The caption is saved before the cost overwrites it, so it can be restored after
                // paying.
                beforeUpgradeText = button.getText();
                button.setText(currentMercenarie.UpgradeCost.ToString());
                button.setSprite(spriteHolder.GetSprite("information_pay_button"));
                button.enableIcon(true);

                // Replaces the pay sprite with the red one at once if credits are already short.
                updateButton();
            }
            else 
            {
                if(Credits.Instance.Value >= currentMercenarie.UpgradeCost)
                {
                    upgradeMode = false;

                    button.setSprite(spriteHolder.GetSprite("upgrade_button"));
                    button.setText(beforeUpgradeText);
                    button.enableIcon(false);

                    // Init runs 0.1s later, after the experience written below has been copied
                    // onto nextLevelMersenarie.
                    DOVirtual.DelayedCall(0.1f, 
                       () => { Init(nextLevelMersenarie); }).SetTarget(gameObject);

                    // For a dead unit, the stored death time is combined with the drop in respawn
                    // time, for example 600s down to 480s gives 120s, through
                    // Timers.DateWithTimeSpan. For a living unit it is set to DateTime.MinValue.
                    if (!Timers.Instance.isMercAlive(currentMercenarie.Type))
                    {
                        System.DateTime  death = Timers.Instance.lastDeathTime(currentMercenarie.Type).Value;
                        TimeSpan delta = new TimeSpan(0,0, currentMercenarie.RespawnTime - nextLevelMersenarie.RespawnTime);
                        death = Timers.DateWithTimeSpan(death, delta);
                        Timers.Instance.setLastDeathTime(currentMercenarie.Type, death);
                    }
                    else
                    {
                        Timers.Instance.setLastDeathTime(currentMercenarie.Type, DateTime.MinValue);
                    }
                    

                    Quests.Instance.RegisterEvent(Quest.QtType.UpgradeMercenarie, 1);
                    AchievManager.Instance.RegisterMercUpgrade();

                    Mercenaries.Instance.SetLevelForMercType(nextLevelMersenarie.Type, nextLevelMersenarie.Level);
                    // Leftover experience carries over: 130 current with 100 needed leaves 30.
                    Mercenaries.Instance.SetExpCurrentForMercType(currentMercenarie.Type, currentMercenarie.ExpCurrent - currentMercenarie.ExpToUpgrade);
                    nextLevelMersenarie.ExpCurrent = currentMercenarie.ExpCurrent - currentMercenarie.ExpToUpgrade;

                    Mercenaries.Instance.Save();


                    Credits.Instance.SpendCredits(currentMercenarie.UpgradeCost, "UpgradeMercenarie");
                    SoundManager.Instance.Upgrade();
                    if (upgraded != null)
                        upgraded(nextLevelMersenarie);

                    CloudSaver.Instance.Save();
                }
                else
                {
                    // With too few credits the button turns red and the shop opens; upgradeMode
                    // stays true, so the next press checks credits again.
                    button.setSprite(spriteHolder.GetSprite("red_wide_button"));

                    ShopMenu.CreateFrom("MercenarieCardUpgrade", null, 1).OnClose = () => {};
                    
                }

            }
        } 

        /// <summary>
        /// close is registered with AndroidInputManager while the card is enabled and removed on
        /// disable.
        /// </summary>
        private void OnEnable()
        {
            AndroidInputManager.addEvent(close);
            updateButton();
        }
        private void OnDisable()
        {
            AndroidInputManager.removeEvent(close);
        }

        /// <summary>
        /// Notifies clickAction, stops tweens, plays the hide animation, destroys the card once
        /// that finishes, then notifies closeAction.
        /// </summary>
        void close()
    	{
            if(clickAction!= null) clickAction();
            

    		DOTween.Kill(gameObject);

            // Unregistered here too, so close cannot fire again while the hide animation plays.
            AndroidInputManager.removeEvent(close);

            animate(false);

            // The delay matches the hide tween length, so the card is destroyed only once it is
            // fully hidden.
            DOVirtual.DelayedCall(ArsenalCard.rotationTime, () => { Destroy(gameObject); }).SetTarget(gameObject);

            if(closeAction != null) closeAction();
        }

        private void OnDestroy()
        {
            DOTween.Kill(gameObject);
        }
    }
}
