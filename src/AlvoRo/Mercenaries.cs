/*
 * Holds one Mercenarie object per MercType, plus level and experience maps that mirror it, and
 * saves them to PlayerPrefs as one B64X-encrypted string. Init creates the empty maps. ParseAll
 * fills them from ConfigLoaderNew rows at each type's stored level. Load decrypts the save and
 * rebuilds each saved mercenary with its perk levels, experience and unlock flag. Unlocking,
 * levelling and experience changes update the object, raise OnUnlocked or OnLevelUp and call Save.
 * The load paths force Trooper to unlocked, and unlocking equips start weapons through
 * GlobalInventory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boomlagoon.JSON;
using AlvoRo;
using ProjectV7.Inventory;
using UnityEngine;

namespace AlvoRo {
    public class Mercenaries : AlvoRo.Singleton<Mercenaries> {
        /// <summary>
        /// Key handed to B64X.Encrypt and B64X.Decrypt. Save, Load and IsMercUnlockedInSaveFile
        /// must use the same value, or the stored string cannot be read back.
        /// </summary>
        private const string EncriptionPassword = "as!@qDS3DS$df1@3";
        public const Mercenarie.MercType DefaultMercenarie = Mercenarie.MercType.Trooper;
        /// <summary>
        /// Live objects keyed by type. This map is empty after Init until ParseAll or ParseMercs
        /// stores entries, and many methods index it directly, so an absent type throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<Mercenarie.MercType, Mercenarie> mercenaries;
        /// <summary>
        /// Stored level per type, kept beside Mercenarie.Level so a level survives when the object
        /// is rebuilt from config. A missing key reads as level 1.
        /// </summary>
        private Dictionary < Mercenarie.MercType, int> levelsPerMercType;
        /// <summary>
        /// Stored experience per type, mirrored into Mercenarie.ExpCurrent. A missing key reads as
        /// 0.
        /// </summary>
        private Dictionary<Mercenarie.MercType, int> expPerMercType;
        private bool inited = false;
        public string TableKey { get; set; }
        /// <summary>
        /// Both events start with a no-op handler, so raising them with no subscribers never hits a
        /// null delegate.
        /// </summary>
        public event System.Action<Mercenarie.MercType> OnUnlocked = (a) => { return; };
        public event System.Action<Mercenarie.MercType> OnLevelUp = (a) => { return; };
        /// <summary>
        /// Entry i is the cost of perk level i+1, and the inline numbers count from 1.
        /// calculateUpgradeCostForLevel adds the first n entries for a perk at level n.
        /// </summary>
        private int[] perksUpgradeCosts = new int[30] {
            300,   //1
            1000,  //2
            2000,  //3
            4000,  //4
            6000,  //5
            8000,  //6
            10000, //7
            15000, //8
            30000, //9
            45000, //10
            60000, //11
            75000, //12
            90000, //13
            105000, // 14
            120000, // 15
            135000, // 16
            165000,
            180000,
            195000,
            210000,
            225000,
            240000,
            255000,
            270000,
            285000,
            300000,
            315000,
            330000,
            345000,
            360000
        };



        /// <summary>
        /// Total of all perk levels across every saved mercenary. It is zeroed and rebuilt on each
        /// ParseMercs run.
        /// </summary>
        public static int fullPerkLevelsCount;


        /// <summary>
        /// Summed upgrade costs of every saved perk level, zeroed and rebuilt in ParseMercs. For
        /// example, health at level 2 and weapon at level 1 add 300+1000 plus 300, giving 1600.
        /// </summary>
        public static int fullUpgradeGoldReward;

        /// <summary>
        /// Without forced, a second call does nothing. A forced call replaces all three maps with
        /// empty ones, so every mercenary, level and experience held so far is dropped until
        /// ParseAll or Load refills them.
        /// </summary>
        public void Init(bool forced = false) {

            if (inited & !forced)
                return;
            inited = true;
            Debug.Log("Mercenreies init");

            InitTableKey("mercenaries");
            mercenaries = new Dictionary<Mercenarie.MercType, Mercenarie>();
            levelsPerMercType = new Dictionary<Mercenarie.MercType, int>();
            expPerMercType = new Dictionary<Mercenarie.MercType, int>();
        }

        public void InitTableKey(string key) {
            TableKey = key;
        }

        public IEnumerable<Mercenarie> GetAll() { return mercenaries.Values; }
        public int GetAllCount()
        {
            return mercenaries.Count;
        }
        public IEnumerable<Mercenarie> GetAllUnlocked() { return mercenaries.Values.Where(m => m.IsUnlocked); }
        public IEnumerable<Mercenarie> GetAllLocked() { return mercenaries.Values.Where(m => !m.IsUnlocked); }

        /// <summary>
        /// Uses the indexer, so it throws KeyNotFoundException when the type has no entry yet.
        /// </summary>
        public Mercenarie GetMerc(Mercenarie.MercType mercType) { return mercenaries[mercType]; }

        public bool IsMercenarieLocked(Mercenarie.MercType mercType) { return !mercenaries[mercType].IsUnlocked; }

        /// <summary>
        /// True when at least one stored mercenary is still locked. Unlock and UnlockAll report the
        /// all-opened achievement when this is false.
        /// </summary>
        public bool IsExistLockedMercenarie() {
            return (mercenaries.Values.FirstOrDefault(m => !m.IsUnlocked) != null);
        }


        /// <summary>
        /// Relocks every mercenary except Trooper and sets its level to 1 and experience to 0 in
        /// both the objects and the maps, then saves once.
        /// </summary>
        public void ResetAllDebug() {
            foreach (Mercenarie mt in mercenaries.Values) {
                if (mt.Type != Mercenarie.MercType.Trooper) {
                    mt.IsUnlocked = false;
                    levelsPerMercType[mt.Type] = mt.Level = 1;
                    SetExpCurrentForMercType(mt.Type, 0);
                }
            }
            Save();
        }
        /// <summary>
        /// Draws an index with UnityEngine.Random.Range(int,int), whose upper bound is exclusive.
        /// It then walks the unlocked mercenaries counting from 1, takes the first whose count
        /// reaches the index, and adds 20000 experience with a save through
        /// IncreaseExpCurrentForMercType.
        /// </summary>
        public void IncreaseOneRandomLevelDebug() {
            int randomIndex = UnityEngine.Random.Range(0, GetAllUnlocked().Count()-1);
            Debug.Log("random Index "+randomIndex);
            int currentIndex = 0;
            Mercenarie randomMert = null;
            foreach (Mercenarie mt in mercenaries.Values) {
                if (mt.IsUnlocked)
                {
                    currentIndex++;
                    if (currentIndex>=randomIndex) {
                        randomMert = mt;
                        break;
                        
                    }
                }
            }
            // When no unlocked mercenary matched, the method calls itself for a fresh draw.
            if (randomMert == null) {
                IncreaseOneRandomLevelDebug();
                return;
            }
            Debug.Log("increasing for "+randomMert.Type);
            IncreaseExpCurrentForMercType(randomMert.Type, 20000);
        }
        /// <summary>
        /// The flag is set and OnUnlocked raised before the start weapons are equipped. The save
        /// and the all-opened achievement check come after that.
        /// </summary>
        public void Unlock(Mercenarie.MercType mercType, bool saving = true) {
            // Lazy init when Init has never run. The new maps are empty, so the lookup below then
            // finds nothing and the call returns.
            if (mercenaries==null && !inited)
            {
                Init(); 
            }
            Mercenarie merc = null;
            mercenaries.TryGetValue(mercType, out merc);
            // Unknown or not yet parsed types are ignored without a log.
            if (merc == null)
                return;
            // An already unlocked mercenary gets no event, no weapon equip and no save, so repeat
            // calls have no effect.
            if (merc.IsUnlocked)
                return;
            merc.Unlock();
            OnUnlocked(mercType);
            EquipStartWeapon(mercType,saving);
            if (saving) {
                Save();
            }
            if (IsExistLockedMercenarie()==false) {
                AchievManager.Instance.RegisterAllMercsOpened();
            }
        }

        /// <summary>
        /// Counts the offer as seen once the mercenary is past level 4 or has more than 100000
        /// experience; level 5 with 0 experience already counts. Otherwise it asks Timers whether
        /// an unlock time was recorded.
        /// </summary>
        public bool wasOfferViewed(Mercenarie.MercType mercType) {
            int currentMercLevel = Mercenaries.Instance.GetLevelForMercType(mercType);
            int currentMercExp = Mercenaries.Instance.GetExpCurrentForMercType(mercType);
            if (currentMercLevel > 4 || currentMercExp > 100000) {
                return true;
            }
            return AlvoRo.Singleton<Timers>.Instance.unlockTime (mercType).HasValue; // проверяем, было ли предложение выдано
        }
        /// <summary>
        /// Records DateTime.Now as the unlock time only on the first call. Later calls find the
        /// offer viewed and just log.
        /// </summary>
        public void ViewOffer(Mercenarie.MercType mercType) { // пометка, что предложение по найму показано
            if (wasOfferViewed (mercType)) {
                Debug.Log (mercType+" offer viewed ");
                return;
            }
            Debug.Log ("View Offer "+mercType);
            if (!AlvoRo.Singleton<Timers>.Instance.unlockTime (mercType).HasValue) { // если не было предложения о найме наёмника, добавляем
                AlvoRo.Singleton<Timers>.Instance.setUnlockTime (mercType, System.DateTime.Now); // отмечаем, что предложение выдано
            }
        }

        /// <summary>
        /// Levelling needs the mercenary unlocked and below Mercenarie.MaxLevel. A type with no
        /// entry throws here.
        /// </summary>
        public bool CanLevelUpMerc(Mercenarie.MercType mercType) {
            Mercenarie merc = mercenaries[mercType];
            return (merc.IsUnlocked && merc.Level < Mercenarie.MaxLevel);
        }

        /// <summary>
        /// Raises OnLevelUp before saving. Only the object's level changes; levelsPerMercType is
        /// not written here.
        /// </summary>
        public void LevelUpMerc(Mercenarie.MercType mercType) {
            if (!CanLevelUpMerc(mercType)) { return; }
            mercenaries[mercType].LevelUp();
            OnLevelUp.Invoke(mercType);
            Save();
        }

        /// <summary>
        /// Unlocks every locked entry without a per-mercenary save, since EquipStartWeapon runs
        /// with saving false, so GlobalInventory.SaveWeapon is not called. It then saves once.
        /// Unlike Unlock, start weapons are equipped before OnUnlocked fires.
        /// </summary>
        public void UnlockAll() {
            foreach (Mercenarie m in mercenaries.Values) {
                if (!m.IsUnlocked) {
                    m.Unlock();
                    EquipStartWeapon(m.Type, false);
                    OnUnlocked(m.Type);
                }
            }

            Save();

            if (IsExistLockedMercenarie()==false)
            {
                AchievManager.Instance.RegisterAllMercsOpened();
            }
        }

        /// <summary>
        /// Builds a fresh object from the config row for the stored level, so the value comes from
        /// config rather than from the live object.
        /// </summary>
        public int GetPerkValue(Mercenarie.MercType mercType) {
            return getCurrentMercenarieByType(mercType).PerkValue;
        }

        /// <summary>
        /// Increments the live object's perk level and saves at once. This method itself checks
        /// neither a level limit nor a cost.
        /// </summary>
        public void UpgradePerk(Mercenarie.MercType mercType, Perks.PerkType perk) {
            mercenaries[mercType].PerkLevels[perk]++;
            Save();
        }

        public bool IsUnlocked(Mercenarie.MercType mercType) {
            return mercenaries[mercType].IsUnlocked;
        }
        /// <summary>
        /// Equips the type's axe first and then, for every type but DeltaScout, the default weapon.
        /// The inventory calls pass false, and only the final SaveWeapon follows the saving flag.
        /// </summary>
        public void EquipStartWeapon(Mercenarie.MercType mercType, bool saving = true)
        {
            // The axe is found by name, so a MercType with no matching "<type>Axe" member in
            // Weapon.WpType makes Enum.Parse throw.
            Weapon.WpType startAxeType = getAxeForMercenarieType(mercType);
            AlvoRo.Singleton<GlobalInventory>.Instance.EquipWeapon(mercType, startAxeType, false);


            if (mercType == Mercenarie.MercType.DeltaScout) {
                return;
            }

            Weapon.WpType startWeaponType = GetDefaultWeaponTypeByMercType(mercType);

            // Only a newly added weapon can get start ammo. It gets GetStartAmmoForMercType's 200
            // only when its ammo type is at 0 and the mercenary is Trooper; other types get the
            // weapon with no ammo.
            if (!AlvoRo.Singleton<GlobalInventory>.Instance.haveWeapon(startWeaponType))
            {
                AlvoRo.Singleton<GlobalInventory>.Instance.AddWeapon(startWeaponType, false, 1);
                // First throws InvalidOperationException if WeaponsNew has no entry of this weapon
                // type.
                IngameItem.AmmoType startAmmoType = AlvoRo.Singleton<WeaponsNew>.Instance.GetAll().First(w => w.Type == startWeaponType).AmmoType;
                if (AlvoRo.Singleton<GlobalInventory>.Instance.GetAmmo(startAmmoType) == 0) { // патронов нет, так как возможно это первое начало игры

                    if (mercType == Mercenarie.MercType.Trooper) {
                        AlvoRo.Singleton<GlobalInventory>.Instance.AddAmmo(startAmmoType, GetStartAmmoForMercType(mercType));
                    }
                    Debug.Log("<color=orange>добавляем оружие "+startWeaponType+"</color> и 200 патронов");
                }
            }
            AlvoRo.Singleton<GlobalInventory>.Instance.EquipWeapon(mercType, startWeaponType, false);
            if (saving) {
                AlvoRo.Singleton<GlobalInventory>.Instance.SaveWeapon();
            }
        }

        /// <summary>
        /// Every branch, including default, returns 200.
        /// </summary>
        private int GetStartAmmoForMercType(Mercenarie.MercType mercType)
        {
            switch (mercType) { 
                case Mercenarie.MercType.Commandos:
                    return 200;
                case Mercenarie.MercType.HellStriker:
                    return 200;
                case Mercenarie.MercType.Deltasquad:
                    return 200;
                case Mercenarie.MercType.DeltaScout:
                    return 200;
                case Mercenarie.MercType.Medic:
                    return 200;
                case Mercenarie.MercType.Scout:
                    return 200;
                case Mercenarie.MercType.Sniper:
                    return 200;
                case Mercenarie.MercType.Trooper:
                    return 200;
                default:
                    return 200;
            }
        }

        /// <summary>
        /// Example: Sniper maps to the Weapon.WpType member named SniperAxe.
        /// </summary>
        public Weapon.WpType getAxeForMercenarieType(Mercenarie.MercType mercType) {
            return (Weapon.WpType)Enum.Parse(typeof(Weapon.WpType), mercType.ToString() + "Axe");
        }
        public Weapon.WpType GetDefaultWeaponTypeByMerc(Mercenarie merc) {
            return GetDefaultWeaponTypeByMercType(merc.Type);
        }

        /// <summary>
        /// Returns Pistol1 for every type, so all mercenaries share one default weapon.
        /// </summary>
        public Weapon.WpType GetDefaultWeaponTypeByMercType(Mercenarie.MercType type) {
            return Weapon.WpType.Pistol1;
        }

        /// <summary>
        /// Rebuilds one object per MercType value from config at the stored level, defaulting to 1,
        /// and overwrites existing entries. Unlock flags, experience and perk levels are not copied
        /// from the old entries. When config is not loaded, the builder returns null and null is
        /// stored.
        /// </summary>
        public void ParseAll()
        {
            Debug.Log("PARSE ALL MERCENARIES - первоначальная загрузка типов");

            foreach (Mercenarie.MercType type in Enum.GetValues(typeof(Mercenarie.MercType)) ) { 
                Mercenarie m = GetMercenarieByTypeAndLevel(type, GetLevelForMercType(type));
                mercenaries[type] = m;
            }
        }

        public int GetLevelForMercType(Mercenarie.MercType mType)
        {
            if (levelsPerMercType.ContainsKey(mType))
            {
                return levelsPerMercType[mType];
            }
            return 1;

        }

        public int GetExpCurrentForMercType(Mercenarie.MercType mType)
        {
            if (expPerMercType.ContainsKey(mType))
            {   
                return expPerMercType[mType];
            }
            return 0;

        }

        /// <summary>
        /// Clamps the level to MaxLevel and never sets it below the live object's current level;
        /// asking for 3 when the object is at 5 keeps 5. It writes both the map and the object, so
        /// mType must already have an entry, and it does not save.
        /// </summary>
        public void SetLevelForMercType(Mercenarie.MercType mType, int level) {
            if (level > Mercenarie.MaxLevel) {
                level = Mercenarie.MaxLevel;
            }
            if (mercenaries.ContainsKey(mType))
            {
                int currentLevel = mercenaries[mType].Level;
                if (currentLevel > level)
                {
                    level = currentLevel;
                }
            }
            levelsPerMercType[mType] = level;
            mercenaries[mType].Level = level;
        }

        /// <summary>
        /// Keeps the map and the live object in step without saving. The type needs an entry in
        /// mercenaries.
        /// </summary>
        public void SetExpCurrentForMercType(Mercenarie.MercType mType, int exp)
        {
            expPerMercType[mType] = exp;
            mercenaries[mType].ExpCurrent = exp;
        }

        /// <summary>
        /// Adds to the stored value, counting from 0 when the key is missing, then saves; 1500 plus
        /// 500 stores 2000.
        /// </summary>
        public void IncreaseExpCurrentForMercType(Mercenarie.MercType mType, int deltaExp)
        {
            SetExpCurrentForMercType(mType,GetExpCurrentForMercType(mType) + deltaExp);
            Save();
        }

        /// <summary>
        /// Returns null for level 0 or when ConfigLoaderNew has no rows. Otherwise it reads the row
        /// at index level-1 of that type's list, so level 1 reads the first row and a level past
        /// the end of the list throws.
        /// </summary>
        public Mercenarie GetMercenarieByTypeAndLevel(Mercenarie.MercType mType, int level) {
            if (level == 0) return null;
            SortedDictionary<Mercenarie.MercType, List<JSONObject>> objs = AlvoRo.Singleton<ConfigLoaderNew>.Instance.jsonObjectsByMercType;
            if (objs == null || objs.Count == 0) return null;
            JSONObject obj = objs[mType][level - 1];
            int health = (int)obj.GetNumber("health");
            int perkValue = (int)obj.GetNumber("perk value");
            int weaponBonus = (int)obj.GetNumber("weapon_bonus");
            int axeBonus = (int)obj.GetNumber("axe_dmg_bonus");
            int skillCooldown = (int)obj.GetNumber("skill_cooldown");
            // The cast binds before the multiply, so a config value of 2.5 becomes 2 and then
            // 2000.
            int exp2upgrade = (int)obj.GetNumber("K_exp_to_upgrade") * 1000;
            int upgradeCost = (int)obj.GetNumber("upgrade_cost");
            int respawnSeconds = (int)obj.GetNumber("respawn_time_sec");

            return new Mercenarie(mType, level, perkValue, health, weaponBonus, axeBonus, skillCooldown, exp2upgrade, upgradeCost, respawnSeconds);
        }

        /// <summary>
        /// Builds a fresh config object for the stored level and copies in the stored experience
        /// and the live unlock flag. Perk levels are those of the new object. A null from the
        /// builder makes the next line throw.
        /// </summary>
        public Mercenarie getCurrentMercenarieByType(Mercenarie.MercType mType) {
            Mercenarie result = GetMercenarieByTypeAndLevel(mType, GetLevelForMercType(mType));
            result.ExpCurrent = GetExpCurrentForMercType(mType);
            result.IsUnlocked = mercenaries[mType].IsUnlocked;
            return result;
        }

        #region Saving
        /// <summary>
        /// Each mercenary is written by ToString("&amp;") and the entries are joined with spaces
        /// before encryption. ParseMercs and IsMercUnlockedInSaveFile split on the same two
        /// separators.
        /// </summary>
        public void Save() {
            PlayerPrefs.SetString("Mercenaries.data", B64X.Encrypt(string.Join(" ", mercenaries.Values.Select(m => m.ToString("&")).ToArray()), EncriptionPassword));
        }

        /// <summary>
        /// The first Unlock runs Init when it is needed. After ParseMercs rebuilds the entries from
        /// the save, Trooper is unlocked again, which also equips its start weapon if it was
        /// locked.
        /// </summary>
        public void Load() {
            Unlock(Mercenarie.MercType.Trooper, false);
            if (!inited)
                return;
            Debug.Log("Mercenaries load save file");
            string raw = PlayerPrefs.GetString("Mercenaries.data", string.Empty);
            string decrypted = B64X.Decrypt(raw,EncriptionPassword);
            ParseMercs(decrypted);
            Unlock(Mercenarie.MercType.Trooper, false);
        }

        /// <summary>
        /// Reads PlayerPrefs directly, independent of instance state. It returns false when there
        /// is no save or the type is absent or locked, and a saved Trooper entry always counts as
        /// unlocked.
        /// </summary>
        public static bool IsMercUnlockedInSaveFile(Mercenarie.MercType mt)
        {
            string raw = PlayerPrefs.GetString("Mercenaries.data", string.Empty);
            bool empty = (raw == string.Empty);
            if (empty == true) {
                return false;
            }
            string decrypted = B64X.Decrypt(raw, EncriptionPassword);
            string[] parsed = decrypted.Split(new char[]
            {
                ' '
            }, StringSplitOptions.RemoveEmptyEntries);
            if (parsed == null || parsed.Length == 0)
            {
                return false;
            }
            foreach (string merc in parsed)
            {
                string[] parsedMerc = merc.Split(new char[]
                {
                    '&'
                });

                Debug.Log("parsing merc : " + merc+" "+parsedMerc[0]);

                // Field 0 is the type as an int and field 1 is the unlock flag as 0 or 1.
                // Convert.ToInt32 throws on a malformed entry.
                Mercenarie.MercType type = (Mercenarie.MercType)System.Convert.ToInt32(parsedMerc[0]);
                bool unlocked = System.Convert.ToBoolean(System.Convert.ToInt32(parsedMerc[1]));
                if (!unlocked && type == Mercenarie.MercType.Trooper)
                {
                    unlocked = true;
                }
                if (mt == type)
                {
                    if (unlocked)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same effect as IncreaseExpCurrentForMercType, but it writes the map and the object
        /// directly and adds a log line.
        /// </summary>
        public void increaseExpForMercType(Mercenarie.MercType mercType, int deltaExp) {
            int exp = GetExpCurrentForMercType(mercType);
            expPerMercType[mercType] =  exp + deltaExp;
            mercenaries[mercType].ExpCurrent = expPerMercType[mercType];
            Debug.Log("##############EXP: "+exp+" + " +deltaExp+" = "+ expPerMercType[mercType]);
            Save();
        }

        /// <summary>
        /// For each perk type, the sum of levels across all saved mercenaries. ParseMercs replaces
        /// it with a new dictionary on every run.
        /// </summary>
        public Dictionary<Perks.PerkType,int> cachedPerkLevels { get; private set; }
        
        /// <summary>
        /// Rebuilds mercenaries from the decrypted save. Field 0 is the type, 1 the unlock flag, 2,
        /// 4 and 5 the health, weapon bonus and cooldown perk levels, 6 the level and 7 the
        /// experience. Totals are reset first, so empty data leaves them at zero.
        /// </summary>
        private void ParseMercs(string data)
        {
            if (!inited) { Init(); }
            cachedPerkLevels = new Dictionary<Perks.PerkType, int>();
            cachedPerkLevels[Perks.PerkType.Health] = 0;
            cachedPerkLevels[Perks.PerkType.WeaponBonus] = 0;
            cachedPerkLevels[Perks.PerkType.SkillCooldown] = 0;
            fullPerkLevelsCount = fullUpgradeGoldReward = 0;
            Debug.Log("Parsing merks");
            string[] parsed = data.Split(new char[]
            {
                ' '
            }, StringSplitOptions.RemoveEmptyEntries);
            if (parsed == null || parsed.Length == 0)
            {
                return;
            }
            Debug.Log("(parsed merks length) = "+parsed.Length);
            foreach (string merc in parsed)
            {
                string[] parsedMerc = merc.Split(new char[]
                {
                    '&'
                });

                Mercenarie.MercType type = (Mercenarie.MercType)System.Convert.ToInt32(parsedMerc[0]);
                bool unlocked = System.Convert.ToBoolean(System.Convert.ToInt32(parsedMerc[1]));
                if (!unlocked && type == Mercenarie.MercType.Trooper)
                {
                    unlocked = true;
                }

                // Level defaults to 1 for short entries. A failed or zero parse also becomes 1,
                // since TryParse leaves 0 on failure.
                int level = 1;
             if (parsedMerc.Length<7)
                {
                    level = 1;
                }
                else {
                    int.TryParse(parsedMerc[6].ToString(), out level);
                    if (level == 0)
                    {
                        level = 1;
                    }
                }

                // Experience stays 0 when field 7 is missing or fails to parse.
                int exp = 0;
                if (parsedMerc.Length >= 8) {
                    int.TryParse(parsedMerc[7], out exp);
                }

                // A saved level can only raise the stored one, never lower it.
                if (GetLevelForMercType(type) < level)
                {
                    SetLevelForMercType(type, level);
                }
                expPerMercType[type] = exp;
                // safeGetInt turns a missing or bad field into 0 with an error log, so short
                // entries load with zero perks.
                int healthLevel = safeGetInt( parsedMerc, 2);
                int dmgLevel = safeGetInt(parsedMerc, 4);
                int cooldownLevel = safeGetInt(parsedMerc, 5);

                cachedPerkLevels[Perks.PerkType.Health] += healthLevel;
                cachedPerkLevels[Perks.PerkType.WeaponBonus] += dmgLevel;
                cachedPerkLevels[Perks.PerkType.SkillCooldown] += cooldownLevel;

                fullPerkLevelsCount += (healthLevel + dmgLevel + cooldownLevel);

                // Example: perk levels 3, 1 and 0 add 3300, 300 and 0, giving 3600 gold.
                fullUpgradeGoldReward += (calculateUpgradeCostForLevel(healthLevel) + calculateUpgradeCostForLevel(dmgLevel) + calculateUpgradeCostForLevel(cooldownLevel));

                // Rebuilt from config at the resulting level. If config is missing, the result is
                // null and this type keeps its previous entry.
                Mercenarie mercenarie = GetMercenarieByTypeAndLevel(type, GetLevelForMercType(type));
                if (mercenarie != null) {
                    mercenarie.PerkLevels[Perks.PerkType.Health] = healthLevel;
                    mercenarie.PerkLevels[Perks.PerkType.WeaponBonus] = dmgLevel;
                    mercenarie.PerkLevels[Perks.PerkType.SkillCooldown] = cooldownLevel;

                    mercenarie.ExpCurrent = exp;
                    mercenarie.IsUnlocked = unlocked;
                    if (unlocked) {
                        Debug.Log ("открыт "+type + " level " + level + " exp"+exp);
                        // Unlock acts on the entry still stored in mercenaries, because the new
                        // object is stored only after this call. If that entry was locked,
                        // OnUnlocked fires and start weapons are equipped without saving.
                        Unlock(type, false);
                    }
                    mercenaries[type] = mercenarie;
                }
            }
            Debug.Log("<color=white>fullPerkLevelsCount </color>"+fullPerkLevelsCount) ;
        }

        /// <summary>
        /// Sums the first level entries of perksUpgradeCosts. Indexes past the 30th throw inside
        /// the try, are logged and add nothing, so the result stops growing after level 30.
        /// </summary>
        private int calculateUpgradeCostForLevel(int level) {
            int result = 0;
            for (int i = 0; i < level; i++) {
                try {
                    int cost = perksUpgradeCosts[i];
                    result += cost;
                } catch (Exception ex) {
                    Debug.LogError(ex.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns 0 with an error log, instead of throwing, on a missing index or non-numeric
        /// text.
        /// </summary>
        private int safeGetInt(string[] parsed, int index) {

            try {
                return System.Convert.ToInt32(parsed[index]);
            }catch (Exception ex) {
                Debug.LogError(ex.Message);
                return 0;
            }
        }
        #endregion Saving
    }
}
