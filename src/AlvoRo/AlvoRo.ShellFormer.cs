/*
 * Builds the room layout on a 100×100 integer grid from presets that are loaded once from a JSON
 * resource, each stored as four variants. Generate checks the configuration, clears the grid and
 * the usage counters, and draws a target volume. It places the first preset at (50,50), then
 * repeatedly picks a random placed preset and grows a new preset from one of its free joints.
 * Growth stops at the target volume or when the attempt budget runs out, and leftover joint cells
 * are then cleared. Canvas, InsertedPresets and PresetUsages are shared by these steps and reset
 * on each Generate.
 */
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;

namespace AlvoRo
{
    public class ShellFormer : Singleton<ShellFormer>
    {
        public const int CanvasWidth = 100;
        public const int CanvasHeight = 100;

        /// <summary>
        /// Indexed as [x, y]. Cells hold preset body values, EmptyCell, JointCell, or 1 where a
        /// joint was connected.
        /// </summary>
        public readonly int[,] Canvas;

        private Configuration Config;
        private List<Preset> MapPresets;
        private List<InsertedPreset> InsertedPresets;
        private Dictionary<Preset.Type, int> PresetUsages;
        /// <summary>
        /// Recomputed from the placed presets on every read, so each use walks the whole list.
        /// </summary>
        private int TotalInsertedPresetsVolume
        {
            get
            {
                int result = 0;
                foreach(var ip in InsertedPresets)
                {
                    result += ip.OriginalPreset.Volume; 
                }
                return result;
            }
        }
        /// <summary>
        /// Target total volume for the current generation, drawn in PrepareForGeneration.
        /// </summary>
        private int MaxVolume;
        
        public void Init() { }

        public ShellFormer()
        {
            MapPresets = new List<Preset>();
            InsertedPresets = new List<InsertedPreset>();
            Canvas = new int[CanvasWidth, CanvasHeight];

            PresetUsages = new Dictionary<Preset.Type, int>();

            LoadPresets();
        }

        public void Generate(Configuration config)
        {
            SetConfig(config);
            PrepareForGeneration();

            //main first block           
            ApplyPreset(new Pair<int, int>(50, 50), MapPresets[0]);

            // The attempt budget is three times the target. For example, a target of 20 allows at
            // most 60 GrowFrom calls, and attempts that find nothing still use up the budget.
            for (int i = MaxVolume * 3; i > 0 && TotalInsertedPresetsVolume < MaxVolume; i--)
            {
                // The pick is among all placed presets, including those with no free joints left.
                GrowFrom(InsertedPresets[Random.Range(0, InsertedPresets.Count)]); 
            }

            RemoveUnusedJoints();
        }

        private void SetConfig(Configuration config)
        {
            Config = config;

            // Generation stops with an exception before any state is reset if the configuration is
            // incomplete.
            if(!Config.IsCorrectlyConfiguried)
            {
                throw new System.Exception("Map Configuration wasnt well configurated!"); 
            }
        }

        private void PrepareForGeneration()
        {
            for (int i = 0; i < CanvasHeight; i++)
            {
                for (int j = 0; j < CanvasWidth; j++)
                {
                    Canvas[j, i] = Preset.EmptyCell;
                }
            }
            InsertedPresets.Clear();
            PresetUsages.Clear();

            // The maximum is increased by one because the integer Range excludes it. For example,
            // limits 10..15 give a value from 10 to 15.
            MaxVolume = Random.Range(Config.volumeLimit.X, Config.volumeLimit.Y + 1);
        }

        private void GrowFrom(InsertedPreset insertedPreset)
        {
            var presetsToHorizontal = new List<AvailablePreset>();
            var presetsToVertical = new List<AvailablePreset>();
            // Read once, so every candidate in this call is checked against the volume before
            // growth.
            int totalIPVolume = TotalInsertedPresetsVolume;

            //add to horizontal list
            foreach (var ipJoint in insertedPreset.HorizontalJoints)
            {
                foreach (var preset in MapPresets)
                {
                    // A preset qualifies only if its type is under its limit and it would not push
                    // the total past MaxVolume. One entry is added per fitting pair of joints, so
                    // a preset with more fitting joints is more likely to be chosen. Horizontal
                    // joints are only paired with horizontal joints.
                    if (preset.HorizontalJoints.Count > 0 && CanUsePresetType(preset.PresetType) && totalIPVolume + preset.Volume <= MaxVolume)
                    {
                        foreach (var presetJoint in preset.HorizontalJoints)
                        {
                            if(CanApplyPreset(insertedPreset, preset, ipJoint, presetJoint))
                            {
                                presetsToHorizontal.Add(new AvailablePreset(ipJoint, presetJoint, preset));
                            }
                        }
                    }
                }
            }

            //add in vertical list
            foreach (var ipJoint in insertedPreset.VerticalJoints)
            {
                foreach (var preset in MapPresets)
                {
                    if (preset.VerticalJoints.Count > 0 && CanUsePresetType(preset.PresetType) && totalIPVolume + preset.Volume <= MaxVolume)
                    {
                        foreach (var presetJoint in preset.VerticalJoints)
                        {
                            if (CanApplyPreset(insertedPreset, preset, ipJoint, presetJoint))
                            {
                                presetsToVertical.Add(new AvailablePreset(ipJoint, presetJoint, preset));
                            }
                        }
                    }
                }
            }

            //early return
            if (presetsToHorizontal.Count == 0 && presetsToVertical.Count == 0)
            {
                return;
            }

            // Each flag is true when the other list is empty. When useVertical ends true, the
            // vertical list is used, and the reverse.
            bool useHorizontal = presetsToVertical.Count == 0;
            bool useVertical = presetsToHorizontal.Count == 0;

            if (!useVertical && !useHorizontal)
            {
                // Range(0,100) gives 0–99, and only 51–99 pass. So vertical wins 49 times in 100
                // when both lists have candidates.
                useVertical = Random.Range(0,100) > 50;
            }

            AvailablePreset presetForInsert; 
            if (useVertical)
            {
                presetForInsert = GetAvailablePreset(presetsToVertical);

                // The chosen joint moves to the used list so it is not offered again.
                insertedPreset.VerticalJoints.Remove(presetForInsert.InsertJoint);
                insertedPreset.UsedVerticalJoints.Add(presetForInsert.InsertJoint);
            }
            else
            {
                presetForInsert = GetAvailablePreset(presetsToHorizontal);

                insertedPreset.HorizontalJoints.Remove(presetForInsert.InsertJoint);
                insertedPreset.UsedHorizontalJoints.Add(presetForInsert.InsertJoint);
            }
            // The new preset's origin puts its joint on the same cell as the insert joint.
            // Example: position (50,50), insert joint (4,2) and preset joint (0,2) give a start of
            // (54,50).
            int startX = insertedPreset.Position.X + presetForInsert.InsertJoint.X - presetForInsert.PresetJoint.X;
            int startY = insertedPreset.Position.Y + presetForInsert.InsertJoint.Y - presetForInsert.PresetJoint.Y;
            ApplyPreset(new Pair<int, int>(startX, startY), presetForInsert.Preset);
            // The shared joint cell becomes a passage. ApplyJoint also converts any joint cell
            // directly to its right or below.
            ApplyJoint(new Pair<int, int>(insertedPreset.Position.X + presetForInsert.InsertJoint.X, insertedPreset.Position.Y + presetForInsert.InsertJoint.Y));
        }

        private void ApplyPreset(Pair<int, int> startPos, Preset mapPreset, bool register = true)
        {
            for (int i = 0; i < mapPreset.Width; i++)
            {
                for (int j = 0; j < mapPreset.Height; j++)
                {
                    // Clamping keeps the writes inside the grid. For grown presets, CanApplyPreset
                    // has already rejected any cell outside it.
                    int horizontalPos = Mathf.Clamp(startPos.X + i, 0, CanvasWidth - 1);
                    int verticalPos = Mathf.Clamp(startPos.Y + j, 0, CanvasHeight - 1);
                    // Empty cells in a preset body leave the canvas unchanged, so overlapping
                    // joint cells are not erased.
                    if (mapPreset.Body[i, j] != Preset.EmptyCell)
                    {                       
                        Canvas[horizontalPos, verticalPos] = mapPreset.Body[i, j];
                    }
                }
            }

            //register presets
            if (!register)
                return;

            // The usage counts feed CanUsePresetType. Passing register false would skip both the
            // count and the list entry.
            if(!PresetUsages.ContainsKey(mapPreset.PresetType))
            {
                PresetUsages.Add(mapPreset.PresetType, 1);
            }
            else
            {
                PresetUsages[mapPreset.PresetType]++;
            }
            
            InsertedPresets.Add(new InsertedPreset(mapPreset, startPos));
        }

        private void ApplyJoint(Pair<int, int> jointPosition)
        {
            // Only the right and lower neighbours are checked, so a joint that spans two cells in
            // either direction opens completely.
            Canvas[jointPosition.X, jointPosition.Y] = 1;
            if (Canvas[jointPosition.X + 1, jointPosition.Y] == Preset.JointCell)
            {
                Canvas[jointPosition.X + 1, jointPosition.Y] = 1;
            }
            if (Canvas[jointPosition.X, jointPosition.Y + 1] == Preset.JointCell)
            {
                Canvas[jointPosition.X, jointPosition.Y + 1] = 1;
            }
        }

        private void RemoveUnusedJoints()
        {
            // Any joint never connected by growth is turned back into empty space.
            for (int i = 0; i < CanvasHeight; i++)
            {
                for (int j = 0; j < CanvasWidth; j++)
                {
                    if (Canvas[j, i] == Preset.JointCell)
                    {
                        Canvas[j, i] = Preset.EmptyCell;
                    }
                }
            }
        }

        private AvailablePreset GetAvailablePreset(List<AvailablePreset> presets)
        {
            var drops = new List<Pair<float, AvailablePreset>>();
            foreach(var preset in presets)
            {
                // The weight is the configured rate for the preset's type. The indexer throws if
                // that type has no rate.
                drops.Add(new Pair<float, AvailablePreset>(Config.presetUsageRates[preset.Preset.PresetType], preset));
            }
            return DropManager<AvailablePreset>.GenerateDrop(drops);
        }

        /// <summary>
        /// Once the count reaches the limit, that type is blocked; a limit of 0 blocks it from the
        /// start.
        /// </summary>
        private bool CanUsePresetType(Preset.Type presetType)
        {
            // Example: with a hall limit of 3 and three halls placed, 3 < 3 is false, so no more
            // halls are offered.
            return (PresetUsages.ContainsKey(presetType) ? PresetUsages[presetType] : 0) < Config.presetUsageLimitations[presetType];
        }

        /// <summary>
        /// Empty cells and open joints may be covered. Any other nonzero cell blocks the placement,
        /// and so does a cell that would lie past the grid.
        /// </summary>
        private bool CanApplyPreset(InsertedPreset insertedPreset, Preset preset, Pair<int, int> insertedJoint, Pair<int, int> presetJoint)
        {
            for (int i = 0; i < preset.Width; i++)
            {
                for (int j = 0; j < preset.Height; j++)
                {
                    if (preset.Body[i, j] != Preset.EmptyCell)
                    {
                        // This uses the same origin offset as GrowFrom, so the check covers
                        // exactly the cells the placement would write.
                        int horizontal = insertedPreset.Position.X + (insertedJoint.X - presetJoint.X) + i;
                        int vertical = insertedPreset.Position.Y + (insertedJoint.Y - presetJoint.Y) + j;

                        // && binds tighter than ||, so the final condition means a cell that is
                        // neither empty nor a joint.
                        if(horizontal < 0 || vertical < 0 || horizontal >= CanvasWidth || vertical >= CanvasHeight || Canvas[horizontal, vertical] != Preset.EmptyCell && Canvas[horizontal, vertical] != Preset.JointCell)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        private bool IsPostionFreeForApply(Pair<int, int> position) {

            // Checks the 2×2 block whose lower-right corner is the given position.
            for (int i = position.X - 1; i <= position.X; i++)
            {
                for (int j = position.Y - 1; j <= position.Y; j++)
                {
                    if (Canvas[i, j] != Preset.EmptyCell && Canvas[i, j] != Preset.JointCell)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private void LoadPresets()
        {
            var presetFile = Resources.Load("mapPresets") as TextAsset;
            if (presetFile == null)
            {
                // If the resource is missing, the error is logged and no presets are loaded.
                Debug.LogError($"LOAD FROM RESOURCES ERROR: Cannot open mapPresets");
                return;
            }

            JSONNode data = JSON.Parse(presetFile.text);
            JSONArray presets = data["Presets"].AsArray;
            foreach (JSONNode jsonPreset in presets.Childs)
            {
                // An unrecognised type string falls back to SmallRoom.
                var mapType = Preset.Type.SmallRoom;
                switch (jsonPreset["Type"].Value)
                {
                    case "HALL":
                        mapType = Preset.Type.Hall;
                        break;
                    case "SMALL_ROOM":
                        mapType = Preset.Type.SmallRoom;
                        break;
                    case "CORRIDOR":
                        mapType = Preset.Type.Corridor;
                        break;
                }
                int id = jsonPreset["Id"].AsInt;
                int volume = jsonPreset["Volume"].AsInt;
                // Each JSON preset yields four variants with ids id to id+3: the original, a
                // reversed copy of the same size, and left and right rotations with width and
                // height swapped. All four share the type and volume.
                Preset p1 = new Preset(id, jsonPreset["Width"].AsInt, jsonPreset["Height"].AsInt, mapType, volume);
                Preset p2 = new Preset(id + 1, p1.Width, p1.Height, mapType, volume);
                Preset p3 = new Preset(id + 2, p1.Height, p1.Width, mapType, volume);
                Preset p4 = new Preset(id + 3, p1.Height, p1.Width, mapType, volume);

                p1.Parse(jsonPreset["Body"]);
                p1.CalculateJoints();
                p2.ImportAndReverse(p1.Body);
                p3.ImportAndRotateLeft(p1.Body, p1.Width, p1.Height);
                p4.ImportAndRotateRight(p1.Body, p1.Width, p1.Height);

                MapPresets.Add(p1);
                MapPresets.Add(p2);
                MapPresets.Add(p3);
                MapPresets.Add(p4);
            }
        }
        
    }
}
