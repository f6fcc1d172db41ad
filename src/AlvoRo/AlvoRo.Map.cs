/*
 * Rolls a random layout profile, then builds one map in three steps: the shell former lays out the
 * grid, the splitter divides it, and the content manager fills the rooms. The steps run in that
 * order because each one reads the result of the step before it. Init creates the configuration,
 * splitter and content manager, and it must run before Generate. The splitter is wired to the
 * shell former, and the content manager to the splitter and the raid data.
 */
using UnityEngine;

namespace AlvoRo
{
    public class Map
    {
        private RaidData raidData;
        private ShellFormer former;
        private Configuration config;
        public DetailSplitter Splitter { get; private set; }
        public ContentManager Content { get; private set; }

        public void Init(ShellFormer shellFormer, RaidData data)
        {
            config = new Configuration();
            Splitter = new DetailSplitter();
            Content = new ContentManager();

            former = shellFormer;
            raidData = data;

            Splitter.Init(former);
            Content.Init(Splitter, data);
        }

        public void Generate()
        {
            PrepareConfiguration();
            former.Generate(config);
            Splitter.Split();
            Content.FillRooms(config);
        }

        private void PrepareConfiguration()
        {
            // Unity's integer Random.Range excludes its maximum, so roll takes one of 101 values,
            // 0 to 100. The chance rolls run from 1 to 100. Exactly one profile is true: 0–74
            // gives small rooms, 75–89 halls, 90–94 many halls and 95–100 corridors.
            int roll = Random.Range(0, 101);
            int ammoChance = Random.Range(1, 101);
            int healChance = Random.Range(1, 101);
            bool smallRoomsProfile = roll < 75;
            bool hallsProfile = roll >= 75 && roll < 90;
            bool manyHallsProfile = roll >= 90 && roll < 95;
            bool corridorsProfile = roll >= 95;

            config.SetVolumeLimit(raidData.CurrentLocation.MinRooms, raidData.CurrentLocation.MaxRooms);
            // A terminal is enabled when its roll is at or below the location's chance. For
            // example, a chance of 30 passes on 30 of the 100 possible rolls.
            config.SetTerminals(ammoChance <= raidData.CurrentLocation.AmmoTerminalChance, healChance <= raidData.CurrentLocation.HealTerminalChance);

            if (smallRoomsProfile)
            {
                // Limitations cap how many presets of each type the shell former may place. Rates
                // are the weights it uses when choosing among fitting candidates, so they need not
                // add up to 100.
                config.SetUsageLimitation(Preset.Type.SmallRoom, 99).SetUsageLimitation(Preset.Type.Corridor, 4).SetUsageLimitation(Preset.Type.Hall, 3);
                config.SetUsageRate(Preset.Type.SmallRoom, 85).SetUsageRate(Preset.Type.Corridor, 20).SetUsageRate(Preset.Type.Hall, 10);
            }
            if (hallsProfile)
            {
                config.SetUsageLimitation(Preset.Type.SmallRoom, 99).SetUsageLimitation(Preset.Type.Corridor, 4).SetUsageLimitation(Preset.Type.Hall, 6);
                config.SetUsageRate(Preset.Type.SmallRoom, 70).SetUsageRate(Preset.Type.Corridor, 30).SetUsageRate(Preset.Type.Hall, 35);
            }
            if (manyHallsProfile)
            {
                config.SetUsageLimitation(Preset.Type.SmallRoom, 99).SetUsageLimitation(Preset.Type.Corridor, 4).SetUsageLimitation(Preset.Type.Hall, 8);
                config.SetUsageRate(Preset.Type.SmallRoom, 70).SetUsageRate(Preset.Type.Corridor, 30).SetUsageRate(Preset.Type.Hall, 60);
            }
            if (corridorsProfile)
            {
                config.SetUsageLimitation(Preset.Type.SmallRoom, 99).SetUsageLimitation(Preset.Type.Corridor, 8).SetUsageLimitation(Preset.Type.Hall, 3);
                config.SetUsageRate(Preset.Type.SmallRoom, 60).SetUsageRate(Preset.Type.Corridor, 50).SetUsageRate(Preset.Type.Hall, 25);
            }


        }
    }
}
