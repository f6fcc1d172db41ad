/*
 * Keeps fixed pools of flying effect objects (credits, DNA, items, text, ammo) and launches them
 * from a start to an end position. Each spawn activates the first pool entry whose IsUsing is
 * false and calls its Init. When every entry is busy, the request is dropped without notice.
 * Instance and Canvas find their objects lazily and cache them, and Start destroys a second
 * manager if one is already cached. Several wrappers ignore the end position passed in and use an
 * icon or button position from SharedPanel instead.
 */
using UnityEngine;

namespace AlvoRo
{
    public class FlyingObjsManager : MonoBehaviour
    {
        /// <summary>
        /// Pools filled in the inspector; their sizes cap how many effects of each kind can fly at
        /// once.
        /// </summary>
        [SerializeField] private FxFlyingCredits[] flyingCredits;
        [SerializeField] private FxFlyingCredits[] flyingDnas;
        [SerializeField] private FxFlyingItem[] flyingItems;
        [SerializeField] private FxFlyingText[] flyingText;
        [SerializeField] private FxFlyingAmmo[] flyingAmmo;

        private static FlyingObjsManager instance;
        private static Canvas canvas;

        public static FlyingObjsManager Instance
        {
            get
            {
                // Found once and cached; this stays null if the scene has no manager.
                if (instance == null)
                {
                    instance = FindObjectOfType<FlyingObjsManager>();
                }
                return instance;
            }
        }

        public static Canvas Canvas
        {
            get
            {
                // Prefers SharedPanel's canvas and falls back to the first Canvas in the scene;
                // the result is cached until it is destroyed.
                if (canvas == null)
                {
                    canvas = SharedPanel.Canvas;
                }
                if (canvas == null)
                {
                    canvas = FindObjectOfType<Canvas>();
                }
                return canvas;
            }
        }

        void Start()
        {
            // Only catches a duplicate when another manager is already cached, so this one is not
            // registered by itself.
            if (instance != null && instance != this)
            {
                Debug.LogError("еще один FlyingObjsManager в " + this.transform.parent);
                Destroy(this.gameObject);
            }
        }

        /// <summary>
        /// Stops in-use credits, items and ammo; DNA and text effects keep flying.
        /// </summary>
        public void delAllFlying()
        {
            foreach (var x in flyingCredits) if (x.IsUsing) x.Stop();
            foreach (var x in flyingItems) if (x.IsUsing) x.Stop();
            foreach (var x in flyingAmmo) if (x.IsUsing) x.Stop();
        }

        public void SpawnItem(Vector2 startPosition, Vector2 endPosition, IngameItem.ItType itType)
        {
            foreach (var x in flyingItems)
            {
                if (!x.IsUsing)
                {
                    x.gameObject.SetActive(true);
                    x.Init(startPosition, endPosition, itType);
                    break;
                }
            }
        }

        public void SpawnText(Vector2 startPosition, int value, bool isCrit, bool isMiss)
        {
            foreach (var x in flyingText)
            {
                if (!x.IsUsing)
                {
                    x.gameObject.SetActive(true);
                    // Damage text rises 10 units straight up from where it starts.
                    x.Init(startPosition, startPosition + Vector2.up * 10, value, isCrit, isMiss);
                    break;
                }
            }
        }

        public void SpawnCredits(Vector2 startPosition, Vector2 endPosition, int moneyCount)
        {
            foreach (var x in flyingCredits)
            {
                if (!x.IsUsing)
                {
                    x.gameObject.SetActive(true);
                    x.Init(startPosition, endPosition, moneyCount);
                    break;
                }
            }
        }

        public void SpawnInGame(IngameItem.ItKind itemKind, IngameItem.ItType itType, Vector2 startPosition, Vector2 endPosition)
        {
            if (itemKind == IngameItem.ItKind.Credits)
            {
                // Three coins fly to the credits icon, and only the first carries the money value
                // from Items; the other two carry 0. If only one pool entry is free, the
                // value-carrying coin is the one that flies.
                endPosition = SharedPanel.Instance.GetCreditsIconScreenPosition();
                SpawnCredits(startPosition, endPosition, Singleton<Items>.Instance.GetMoneyValue(itType));
                SpawnCredits(startPosition, endPosition, 0);
                SpawnCredits(startPosition, endPosition, 0);
            }
            else
            {
                // Matches on the enum name, so every ItType whose name starts with "Dna" goes to
                // the DNA icon.
                if (itType.ToString().StartsWith("Dna"))
                {
                    endPosition = SharedPanel.Instance.GetDnaIconScreenPosition();
                }

                // Checked after the DNA case, so Ammo overrides any earlier target with the
                // arsenal button's anchored position plus a (18,6) offset.
                if(itemKind == IngameItem.ItKind.Ammo) {
                    endPosition = SharedPanel.Instance.GetArsenalButton().GetComponent<RectTransform>().anchoredPosition + new Vector2(18, 6);
                }

                SpawnItem(startPosition, endPosition, itType);
            }
        }

        /// <summary>
        /// The endPosition argument is replaced; this plays three coins with no value attached.
        /// </summary>
        public void SpawnCredits(Vector2 startPosition, Vector2 endPosition)
        {
            endPosition = SharedPanel.Instance.GetCreditsIconScreenPosition();
            SpawnCredits(startPosition, endPosition, 0);
            SpawnCredits(startPosition, endPosition, 0);
            SpawnCredits(startPosition, endPosition, 0);
        }

        public void SpawnDna(Vector2 startPosition, Vector2 endPosition, int count)
        {
            // The endPosition argument is replaced by the DNA icon position.
            endPosition = SharedPanel.Instance.GetDnaIconScreenPosition();
            foreach (var x in flyingDnas)
            {
                if (!x.IsUsing)
                {
                    x.gameObject.SetActive(true);
                    x.Init(startPosition, endPosition, count);
                    break;
                }
            }
        }

        public void SpawnAmmo(Vector2 startPosition, Vector2 endPosition, IngameItem.AmmoType ammoType)
        {
            foreach (var x in flyingAmmo)
            {
                if (!x.IsUsing)
                {
                    x.gameObject.SetActive(true);
                    x.Init(startPosition, endPosition, ammoType);
                    break;
                }
            }
        }

        /// <summary>
        /// Uses a (18.5,6) offset from the arsenal button. When count exceeds the free ammo
        /// entries, the extra spawns are dropped.
        /// </summary>
        public void SpawnAmmos(int count, Vector2 startPosition, Vector2 endPosition, IngameItem.AmmoType ammoType) {
            endPosition = SharedPanel.Instance.GetArsenalButton().GetComponent<RectTransform>().anchoredPosition + new Vector2(18.5f, 6);
            for(int i = 0; i < count; i ++) {
                SpawnAmmo(startPosition, endPosition, ammoType);
            }
        }

    }
}
