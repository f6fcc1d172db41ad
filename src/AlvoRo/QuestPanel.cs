/*
 * Renders one quest as a list panel, with its localized description, a progress bar and text, and
 * an icon that shows the quest's target while it is in progress and its reward once it is done.
 * Init binds a quest. For a completed quest it spawns an animated reward effect over the icon and
 * enables the button. A click then runs a flash-and-slide sequence that raises OnRewardGained
 * midway. GetQuestDescription is static and is also used by the completion pop-up. Every tween
 * targets this gameObject, so OnDestroy can kill them all in one call.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace AlvoRo
{
    public class QuestPanel : MonoBehaviour
    {
        [SerializeField] Transform panelBody;
        [SerializeField] Button button;

        [SerializeField] Text questDesc;
        [SerializeField] Text progressText;
        [SerializeField] Text completedText;
        [SerializeField] Text rewardValue;
        [SerializeField] GameObject progress;

        [SerializeField] Image panelBodyImage;
        [SerializeField] Image rewardIcon;
        [SerializeField] Image whitefade;
        [SerializeField] Image progressFilled;
        [SerializeField] FxAnimatedItem fxAnimatedItem;

        [SerializeField] Sprite completedQuestPanelSprite;
        [SerializeField] Sprite notCompletedQuestPanelSprite;
        [SerializeField] Sprite goldboxSprite;
        [SerializeField] Sprite creditsSprite;
        [SerializeField] Sprite boxSprite;
        [SerializeField] Sprite upgradeSprite;
        [SerializeField] Sprite passSectorSprite;
        [SerializeField] Sprite sendSpaceshipSprite;
        [SerializeField] Sprite corpseSprite;
        [SerializeField] Sprite useSpecialPerkSprite;
        [SerializeField] Sprite sellWeaponsSprite;
        [SerializeField] Sprite upgradeSpaceshipSprite;

        [SerializeField] SpriteHolder monsterSpHolder;
        [SerializeField] SpriteHolder itemSpHolder;

        Quest currentQuest;
        FxAnimatedItem animatedItemInst;

        bool once;

        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check.
        /// </summary>
        public event Action<Quest> OnRewardGained = (Quest q) => { };

        /// <summary>
        /// Looks up the key "quest." plus the lowercased type name and formats it with MaxProgress
        /// as {0}; for KillMonster, TargetType is read as a Monster.MnType, localized under
        /// "monster." plus its lowercased name, and passed as {1}.
        /// </summary>
        public static string GetQuestDescription(Quest quest)
        {
            if (quest.Type == Quest.QtType.KillMonster)
            {
                string monsterName = Singleton<LocalizationManager>.Instance.Get("monster." + ((Monster.MnType)quest.TargetType).ToString().ToLower());

                return string.Format(Singleton<LocalizationManager>.Instance.Get("quest." + quest.Type.ToString().ToLower()),
                    quest.MaxProgress, monsterName);
            }
            else
            {
                return string.Format(Singleton<LocalizationManager>.Instance.Get("quest." + quest.Type.ToString().ToLower()),
                    quest.MaxProgress);
            }
        }

        void Start()
        {
            button.onClick.AddListener(OnButtonClicked);
        }

        public void Init(Quest quest, bool fromStart = false)
        {
            // Reference comparison: rebinding the same quest does nothing, even with fromStart
            // set, so the progress animation is not replayed.
            if (currentQuest == quest)
                return;

            currentQuest = quest;

            questDesc.text = GetQuestDescription(quest);

            progress.gameObject.SetActive(!quest.IsCompleted);
            progressText.text = quest.CurrentProgress + "/" + quest.MaxProgress;

            progressFilled.fillAmount = 0;
            // The float cast avoids integer division; for 3 of 4, fill 0.75 tweens over 0.75 s
            // after a 0.25 s delay, so every bar finishes at 1 s whatever its fill.
            float filledAmount = (float)quest.CurrentProgress / quest.MaxProgress;
            progressFilled.DOFillAmount(filledAmount, 1 * filledAmount).SetEase(Ease.OutCubic).SetDelay(1 - filledAmount).SetTarget(gameObject);

            completedText.gameObject.SetActive(quest.IsCompleted);

            button.enabled = quest.IsCompleted;

            if (quest.IsCompleted)
            {
                // Reward visuals are built the first time a completed quest is shown, or again
                // when fromStart is set; the flag is stored on the quest, so it carries over
                // between panels.
                if (fromStart || !quest.IsComplAnimAdded)
                {
                    panelBodyImage.sprite = completedQuestPanelSprite;

                    // A reward of -1 shows the gold box with no number; any other value shows
                    // credits with the amount and raises the icon 3 units to make room for the
                    // text.
                    if (quest.Reward == -1)
                    {
                        rewardIcon.sprite = goldboxSprite;

                        rewardIcon.transform.localPosition = new Vector3(rewardIcon.transform.localPosition.x, 0, 0);

                        rewardValue.gameObject.SetActive(false);
                    }
                    else
                    {
                        rewardIcon.sprite = creditsSprite;

                        rewardValue.gameObject.SetActive(true);

                        rewardIcon.transform.localPosition = new Vector3(rewardIcon.transform.localPosition.x, 3, 0);

                        rewardValue.text = quest.Reward.ToString();
                    }

                    // The effect becomes the icon's first child, copies the reward sprite, and the
                    // icon itself is made fully transparent below, so only the animated copy is
                    // seen.
                    var inst = Instantiate(fxAnimatedItem);

                    inst.transform.SetParent(rewardIcon.transform, false);
                    inst.transform.SetAsFirstSibling();

                    inst.itemIcon.sprite = rewardIcon.sprite;
                    animatedItemInst = inst;
                    inst.Animate();

                    quest.IsComplAnimAdded = true;

                    rewardIcon.color = new Color(0, 0, 0, 0);
                }
            }
            else
            {
                // Rebinding to a quest in progress removes any effect left from a completed quest
                // and makes the icon opaque again.
                if (animatedItemInst != null)
                    Destroy(animatedItemInst.gameObject);

                rewardIcon.color = new Color(1, 1, 1, 1);

                rewardIcon.transform.localPosition = new Vector3(rewardIcon.transform.localPosition.x, 0, 0);

                rewardValue.gameObject.SetActive(false);

                switch (quest.Type)
                {
                    case Quest.QtType.KillMonster:
                        // Monster icons use the key "unit_" plus the lowercased monster type; ammo
                        // quests resolve the item for the ammo type and use "item_" plus its
                        // lowercased item type.
                        rewardIcon.sprite = monsterSpHolder.GetSprite("unit_" + ((Monster.MnType)quest.TargetType).ToString().ToLower());
                        break;
                    case Quest.QtType.UseSpecialPerk:
                        rewardIcon.sprite = useSpecialPerkSprite;
                        break;
                    case Quest.QtType.GatherCredits:
                        rewardIcon.sprite = creditsSprite;
                        break;
                    case Quest.QtType.GatherAmmo:
                        IngameItem it = Singleton<Items>.Instance.GetItemByAmmoType((IngameItem.AmmoType)quest.TargetType);
                        rewardIcon.sprite = itemSpHolder.GetSprite("item_" + it.Type.ToString().ToLower());
                        break;
                    case Quest.QtType.DestroyBox:
                        rewardIcon.sprite = boxSprite;
                        break;
                    case Quest.QtType.UpgradeMercenarie:
                        rewardIcon.sprite = upgradeSprite;
                        break;
                    case Quest.QtType.PassSector:
                        rewardIcon.sprite = passSectorSprite;
                        break;
                    case Quest.QtType.SearchCorpse:
                        rewardIcon.sprite = corpseSprite;
                        break;
                    case Quest.QtType.UpgradeSpaceship:
                        rewardIcon.sprite = upgradeSpaceshipSprite;
                        break;
                    case Quest.QtType.SendSpaceship:
                        rewardIcon.sprite = sendSpaceshipSprite;
                        break;
                    // Unlisted types keep whatever sprite the icon already had.
                    default:
                        break;
                }
            }

            // Resizes the icon to whichever sprite the branches above left on it.
            rewardIcon.SetNativeSize();

            // A description of exactly "?" makes the panel reset this quest through Quests and
            // then run the same reward sequence as a click.
            if (questDesc.text.Equals("?"))
            {
                Singleton<Quests>.Instance.resetQuestAtPosition(currentQuest);
                OnButtonClicked();
            }
        }

        void OnButtonClicked()
        {
            StartCoroutine(ProcessAnimateNewQuest());
        }

        /// <summary>
        /// Order matters: the flash reaches full alpha in 0.08 s before the panel is snapped to x
        /// -160 with the in-progress sprite. The event fires while the flash covers the panel. The
        /// flash then shrinks in 0.1 s, and the panel slides back to 0 over 0.3 s while the bar
        /// empties over 1 s.
        /// </summary>
        IEnumerator ProcessAnimateNewQuest()
        {

            // Credits fly from the pointer only when the reward is not the gold box.
            if (currentQuest.Reward != -1)
                FlyingObjsManager.Instance.SpawnCredits(Input.mousePosition, Vector2.zero);

            Tweener t = whitefade.DOFade(1, 0.08f).SetTarget(gameObject);
            yield return t.WaitForCompletion();

            if (animatedItemInst != null)
                Destroy(animatedItemInst.gameObject);

            panelBody.localPosition = new Vector3(-160, 0, 0);
            panelBodyImage.sprite = notCompletedQuestPanelSprite;

            OnRewardGained(currentQuest);

            t = whitefade.rectTransform.DOScale(0, 0.1f).SetTarget(gameObject);
            yield return t.WaitForCompletion();

            panelBody.DOLocalMoveX(0, 0.3f).SetTarget(gameObject);
            progressFilled.DOFillAmount(0, 1).SetEase(Ease.OutCubic).SetTarget(gameObject);

            // Puts the flash back at alpha 1/255 and scale 1, the starting point for the next
            // fade.
            whitefade.color = new Color(1, 1, 1, 1f / 255);
            whitefade.transform.localScale = new Vector3(1, 1, 1);
        }

        void OnDestroy()
        {
            DOTween.Kill(this.gameObject);
        }
    }
}
