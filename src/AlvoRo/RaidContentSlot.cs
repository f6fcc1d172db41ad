/*
 * Shows one monster slot on the raid screen. It has a spinning icon reel that lands on a given
 * monster, a gold or black button frame depending on whether that monster is a quest target, and a
 * notification dot for monsters not yet viewed. Init must supply the raid menu and menu manager
 * before a click can open a MonsterInfoMenu, and makeClickable attaches or removes the click
 * handler. SetMonster shows a monster at once. ProcessRotateIcons reaches the same end state after
 * the spin and sets isWorking meanwhile so clicks are ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using AlvoRo;

namespace AlvoRo
{

    public class RaidContentSlot : MonoBehaviour
    {

        [SerializeField]
        private UnityEngine.UI.Image buttonIcon;

        [SerializeField]
        private UnityEngine.UI.Image icon1;

        [SerializeField]
        private UnityEngine.UI.Image icon2;

        [SerializeField]
        private SpriteHolder monsterSpriteHolder;

        [SerializeField]
        private GameObject notification;

        [SerializeField]
        private Sprite unknownMonsterSprite;

        [SerializeField]
        private Sprite blackIcon;

        [SerializeField]
        private Sprite goldIcon;

        [SerializeField]
        private Button button;

        IMenuManager menuManager;
        RaidMenu raidMenu;
        bool isWorking;
        Monster.MnType monster;
        private void Start()
        {

        }
        void OnButtonClicked()
        {
            // MnType.None stands for an unknown monster and is not clickable.
            if (isWorking || monster == Monster.MnType.None) return;
            // The first click marks the monster viewed, hides this slot's dot and lets the raid
            // menu refresh its slots.
            if (!Singleton<Monsters>.Instance.IsMonsterViewed(monster))
            {
                Singleton<Monsters>.Instance.MakeMonsterViewed(monster);
                notification.gameObject.SetActive(false);
                raidMenu.UpdateSlotMonsterNotification();
            }

            var monsterInfo = menuManager.OpenMenu<MonsterInfoMenu>() as MonsterInfoMenu;
            // LINQ's First throws if no listed monster has this type.
            monsterInfo.monster = Singleton<Monsters>.Instance.GetAll().First(m => m.Type == monster);
            monsterInfo.LevelNumber = Singleton<PlayerProgressManager>.Instance.CurrentRaidId;
        }

        public void UpdateMonsterNotification()
        {
            if (Singleton<Monsters>.Instance.IsMonsterViewed(monster))
            {
                notification.gameObject.SetActive(false);
            }
        }

        public void Init(RaidMenu raid, IMenuManager manager)
        {
            raidMenu = raid;
            menuManager = manager;
        }

        public void SetMonster(Monster.MnType finalMonster)
        {
            monster = finalMonster;
            // Same layout as the spin: icon2 parked 35 units above, icon1 at the centre.
            icon2.transform.localPosition = new Vector3(0, 35);
            icon1.transform.localPosition = new Vector3(0, 0);

            if (monster == Monster.MnType.None)
            {
                icon1.sprite = unknownMonsterSprite;
            }
            else
            {
                icon1.sprite = monsterSpriteHolder.GetSprite("unit_" + finalMonster.ToString().ToLower());
            }
            icon1.SetNativeSize();
            buttonIcon.sprite = Singleton<Quests>.Instance.IsQuestMonster(finalMonster) ? goldIcon : blackIcon;
            notification.gameObject.SetActive(false);
            if (monster != Monster.MnType.None && !Singleton<Monsters>.Instance.IsMonsterViewed(finalMonster))
            {
                notification.gameObject.SetActive(true);
            }
        }

        public void makeClickable(bool toEnable = true)
        {
            // All listeners are removed first, so repeated calls never attach the handler twice.
            button.onClick.RemoveAllListeners();
            if (toEnable)
            {
                button.onClick.AddListener(OnButtonClicked);
            }
        }

        public IEnumerator ProcessRotateIcons(float rotateTime, Monster.MnType finalMonster)
        {
            float startTime = Time.fixedTime;
            // Stored before spinning so the landing sprite and the checks after the loop use it.
            monster = finalMonster;
            isWorking = true;

            icon2.transform.localPosition = new Vector3(0, 35);
            icon1.transform.localPosition = new Vector3(0, 0);

            Image toCenter = icon2;
            Image toBottom = icon1;

            buttonIcon.sprite = blackIcon;
            notification.gameObject.SetActive(false);
            // Kills leftover tweens targeted at the slot GameObject before a new spin starts.
            DOTween.Kill(gameObject);
            bool needStop;
            do
            {
                // Evaluated at the start of each pass, so at least one pass runs and the first
                // pass that starts after rotateTime lands on the final sprite with an overshoot to
                // -6.
                needStop = Time.fixedTime - startTime > rotateTime;

                var sprite = monster == Monster.MnType.None ? unknownMonsterSprite : monsterSpriteHolder.GetSprite("unit_" + finalMonster.ToString().ToLower());
                toCenter.sprite = needStop ? sprite : monsterSpriteHolder.GetRandomSprite();
                toBottom.sprite = monsterSpriteHolder.GetRandomSprite();

                toCenter.SetNativeSize();
                toBottom.SetNativeSize();

                // Each pass moves the upper image to the centre and the centre image 35 units
                // down, both over 0.125 s.
                Tweener tween = toCenter.transform.DOLocalMoveY(needStop ? -6 : 0.0f, 0.125f).SetTarget(toCenter.transform);
                toBottom.transform.DOLocalMoveY(-35.0f, 0.125f).SetTarget(toBottom.transform);
                yield return tween.WaitForCompletion();

                if (needStop)
                {
                    tween = toCenter.transform.DOLocalMoveY(0.0f, 0.125f).SetTarget(gameObject);
                    yield return tween.WaitForCompletion();
                }

                Image trans = toCenter;
                toCenter = toBottom;
                toBottom = trans;
                toCenter.transform.localPosition = new Vector3(0, 35);

            } while (!needStop);

            // Frame colour and notification dot are restored only after landing, matching what
            // SetMonster shows directly.
            buttonIcon.sprite = Singleton<Quests>.Instance.IsQuestMonster(finalMonster) ? goldIcon : blackIcon;
            if (monster != Monster.MnType.None && !Singleton<Monsters>.Instance.IsMonsterViewed(finalMonster))
            {
                notification.gameObject.SetActive(true);
            }

            isWorking = false;
        }

        private void OnDestroy()
        {
            DOTween.Kill(gameObject);
        }
    }
}
