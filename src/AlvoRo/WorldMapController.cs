/*
 * Maintains a scrolling one-dimensional world map as three lists of spans: background sections,
 * points and locations, each a start position and a width. The map keeps a fixed number of each
 * ahead of CurrentPosition, appending new spans after the furthest one and dropping spans that end
 * behind the visible area. Every change is saved to PlayerPrefs as space-separated,
 * underscore-joined numbers, and the constructor restores that save or builds a fresh map.
 * TestCurrentPosition rebuilds the map around a position derived from a level, while
 * MoveCurrentPosition scrolls it.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

namespace AlvoRo
{
    /// <summary>
    /// A span on the map axis that covers Position up to Position + Width.
    /// </summary>
    public class WorldMapObject
    {
        public int Position { get; protected set; }

        public int Width { get; protected set; }

        public WorldMapObject()
        {
        }

        public WorldMapObject(int width, int position)
        {
            Width = width;
            Position = position;
        }

        public WorldMapObject(string[] data)
        {
            Width = Convert.ToInt32(data[0]);
            Position = Convert.ToInt32(data[1]);
        }

        /// <summary>
        /// True when the span ends at or before value. For example, a span with Position 0 and
        /// Width 48 is lower than or equal to 80, since 80 ≥ 48.
        /// </summary>
        public bool IsLowerOrEqualThen(int value)
        {
            return value >= (Position + Width);
        }

        public bool IsHighterOrEqualThen(int value)
        {
            return value <= Position;
        }

        /// <summary>
        /// Width comes first, matching the order in which the string[] constructor reads the values
        /// back.
        /// </summary>
        public override string ToString()
        {
            return Width + "_" + Position;
        }
    }

    public class WorldMapSection : WorldMapObject
    {
        public const int SmallBackgroundId = 0;
        public const int MaxBackgroundId = 7;

        public const int MinStationId = 1;
        public const int MaxStationId = 7;

        public int BackroundId { get; private set; }

        public int StationId { get; private set; }

        public WorldMapSection(int backgroundId, int stationId, int width, int position) : base(width, position)
        {
            BackroundId = backgroundId;
            StationId = stationId;
        }

        public WorldMapSection(string[] data)
        {
            BackroundId = Convert.ToInt32(data[0]);
            StationId = Convert.ToInt32(data[1]);
            Width = Convert.ToInt32(data[2]);
            Position = Convert.ToInt32(data[3]);
        }

        public override string ToString()
        {
            return BackroundId + "_" + StationId + "_" + Width + "_" + Position;
        }
    }

    public class WorldMapController
    {
        public const int SectionsMaxCount = 6;
        public const int PointsMaxCount = 4;
        public const int LocationsMaxCount = 12;
        /// <summary>
        /// Spans that end at or before CurrentPosition minus this value are discarded.
        /// </summary>
        public const int VisibleAreaHalfSize = 120;

        public int CurrentPosition { get; private set; }

        public List<WorldMapSection> Sections { get; private set; }

        public List<WorldMapObject> Points { get; private set; }

        public List<WorldMapObject> Locations { get; private set; }

        /// <summary>
        /// All four keys must exist for a load; if any is missing, the map is regenerated from
        /// position 0 and saved.
        /// </summary>
        public WorldMapController()
        {
            Sections = new List<WorldMapSection>();
            Points = new List<WorldMapObject>();
            Locations = new List<WorldMapObject>();

            if (PlayerPrefs.HasKey("WorldMapController.data1") &&
                PlayerPrefs.HasKey("WorldMapController.data2") &&
                PlayerPrefs.HasKey("WorldMapController.data3") &&
                PlayerPrefs.HasKey("WorldMapController.data4"))
            {
                Load();
            }
            else
            {
                FillSectionsAndPoints();

                Save();
            }
        }

        public void TestCurrentPosition(int level)
        {
            // Integer division steps the position every three levels: levels 1–3 give 0, levels
            // 4–6 give 180, and level 7 gives 360.
            int cp = ((level - 1) / 3) * 180;

            // An unchanged position keeps the saved map as it is.
            if (cp != CurrentPosition)
            {
                CurrentPosition = cp;

                Sections.Clear();
                Points.Clear();
                Locations.Clear();

                reFillSectionsAndPoints();
                Save();
            }
        }

        public void MoveCurrentPosition(int value)
        {
            CurrentPosition += value;

            // Moving to 200 sets the cut-off to 80, so a small section at 0 (ending at 48) is
            // removed while the next one at 48 (ending at 208) stays.
            Sections.RemoveAll(s => s.IsLowerOrEqualThen(CurrentPosition - VisibleAreaHalfSize));
            Points.RemoveAll(p => p.IsLowerOrEqualThen(CurrentPosition - VisibleAreaHalfSize));
            Locations.RemoveAll(l => l.IsLowerOrEqualThen(CurrentPosition - VisibleAreaHalfSize));

            FillSectionsAndPoints();

            Save();
        }

        private void Save()
        {
            PlayerPrefs.SetInt("WorldMapController.data1", CurrentPosition);
            PlayerPrefs.SetString("WorldMapController.data2",
                string.Join(" ", Sections.Select(s => s.ToString()).ToArray()));
            PlayerPrefs.SetString("WorldMapController.data3",
                string.Join(" ", Locations.Select(l => l.ToString()).ToArray()));
            PlayerPrefs.SetString("WorldMapController.data4",
                string.Join(" ", Points.Select(p => p.ToString()).ToArray()));
        }

        private void Load()
        {
            CurrentPosition = PlayerPrefs.GetInt("WorldMapController.data1", 0);

            var sectionsData = PlayerPrefs.GetString("WorldMapController.data2", string.Empty);

            if (!string.IsNullOrEmpty(sectionsData))
                Sections.AddRange(LoadMapSections(sectionsData));

            var locationsData = PlayerPrefs.GetString("WorldMapController.data3", string.Empty);

            if (!string.IsNullOrEmpty(locationsData))
                Locations.AddRange(LoadMapObjects(locationsData));

            var pointsData = PlayerPrefs.GetString("WorldMapController.data4", string.Empty);

            if (!string.IsNullOrEmpty(pointsData))
                Points.AddRange(LoadMapObjects(pointsData));
        }

        /// <summary>
        /// Each space-separated token is one saved span, split on '_' in the order ToString wrote
        /// it.
        /// </summary>
        private List<WorldMapObject> LoadMapObjects(string source)
        {
            var result = new List<WorldMapObject>();

            var objectDatas = source.Split(' ');

            foreach (var od in objectDatas)
            {
                var objectData = od.Split('_');

                result.Add(new WorldMapObject(objectData));
            }

            return result;
        }

        private List<WorldMapSection> LoadMapSections(string source)
        {
            var result = new List<WorldMapSection>();

            var sectionDatas = source.Split(' ');

            foreach (var sd in sectionDatas)
            {
                var sectionData = sd.Split('_');

                result.Add(new WorldMapSection(sectionData));
            }

            return result;
        }

        /// <summary>
        /// Appends to each list until it reaches its cap. Each new span starts where the furthest
        /// existing one ends, so the spans tile without gaps.
        /// </summary>
        private void FillSectionsAndPoints()
        {
            while (Sections.Count < SectionsMaxCount)
            {
                AddSection();
            }

            while (Points.Count < PointsMaxCount)
            {
                AddPoint();
            }

            while (Locations.Count < LocationsMaxCount)
            {
                AddLocation();
            }
        }

        private void AddSection()
        {
            bool smallFound = false;

            foreach (var s in Sections)
            {
                // The flag is set when a small (width 48) section exists. In that case the next
                // section is always large.
                if (s.Width < 160)
                {
                    smallFound = true;
                    break;
                }
            }

            // Random.Range(0, 100) gives 0–99, so with 70 only 71–99 pass, about a 29% chance of a
            // small section. With 100 nothing passes and the section is large.
            int probability = 70;

            if (smallFound)
                probability = 100;

            int topSectionPos = GetTopSectionPosition();

            // The first section, at position 0, is always small, because Range(0,100) is always
            // greater than -1.
            if (topSectionPos == 0)
                probability = -1;

            WorldMapSection section = GenerateSection(UnityEngine.Random.Range(0, 100) > probability, topSectionPos);

            Sections.Add(section);
        }

        private void AddPoint()
        {
            int topPointPos = GetTopPointPosition();

            WorldMapObject point = new WorldMapObject(240, topPointPos);

            Points.Add(point);
        }

        private void AddLocation()
        {
            int topLocationPos = GetTopLocationPosition();

            WorldMapObject point = new WorldMapObject(60, topLocationPos);

            Locations.Add(point);
        }

        /// <summary>
        /// Picks the span with the greatest Position (the later one on ties) and returns where it
        /// ends. An empty list gives 0, which AddSection treats as the start of the map.
        /// </summary>
        private int GetTopSectionPosition()
        {
            int outPos = 0;
            int outWidth = 0;

            foreach (var s in Sections)
            {
                if (outPos <= s.Position)
                {
                    outPos = s.Position;
                    outWidth = s.Width;
                }
            }

            return outPos + outWidth;
        }

        private int GetTopPointPosition()
        {
            int outPos = 0;
            int outWidth = 0;

            foreach (var p in Points)
            {
                if (outPos <= p.Position)
                {
                    outPos = p.Position;
                    outWidth = p.Width;
                }
            }

            return outPos + outWidth;
        }

        private int GetTopLocationPosition()
        {
            int outPos = 0;
            int outWidth = 0;

            foreach (var l in Locations)
            {
                if (outPos <= l.Position)
                {
                    outPos = l.Position;
                    outWidth = l.Width;
                }
            }

            return outPos + outWidth;
        }

        /// <summary>
        /// Small sections are 48 wide with background 0 and station 0. Large ones are 160 wide with
        /// background and station each drawn from 1–7; the +1 is needed because integer
        /// Random.Range excludes its upper bound.
        /// </summary>
        private WorldMapSection GenerateSection(bool small, int position)
        {
            int backroundId = WorldMapSection.SmallBackgroundId;
            int stationId = 0;
            int width = 48;

            if (!small)
            {
                width = 160;

                backroundId = UnityEngine.Random.Range(1, WorldMapSection.MaxBackgroundId + 1);
                stationId = UnityEngine.Random.Range(WorldMapSection.MinStationId, WorldMapSection.MaxStationId + 1);
            }

            return new WorldMapSection(backroundId, stationId, width, position);
        }

        /// <summary>
        /// Seeds each cleared list with the one span that contains the left edge of the visible
        /// area, CurrentPosition − 120, then tops the list up. This matches what
        /// MoveCurrentPosition would have kept.
        /// </summary>
        private void reFillSectionsAndPoints()
        {
            int curPosMinus = CurrentPosition - VisibleAreaHalfSize;

            // For edges of 60 or more, this equals edge / 60 rounded down. For example,
            // CurrentPosition 180 gives an edge of 60, s = 1, and a location covering 60–120.
            int s = ((curPosMinus - 60) / 60) + 1;

            WorldMapObject location = new WorldMapObject(60, 60 * s);

            Locations.Add(location);

            while (Locations.Count < LocationsMaxCount)
                AddLocation();

            // Points tile every 240 from 0. For example, CurrentPosition 360 gives an edge of 240,
            // s = 1, and a point covering 240–480.
            if (curPosMinus < 240)
                s = 0;
            else
                s = ((curPosMinus - 240) / 240) + 1;

            WorldMapObject point = new WorldMapObject(240, 240 * s);

            Points.Add(point);

            while (Points.Count < PointsMaxCount)
                AddPoint();

            WorldMapSection section = null;

            // Sections are one small span at 0–48 followed by 160-wide spans. An edge below 208
            // still falls in the first two, so the map restarts from 0.
            if (curPosMinus < 208)
            {
                section = GenerateSection(true, 0);

                Sections.Add(section);
            }
            else
            {
                // Picks the large span that holds the edge. For example, an edge of 240 gives s =
                // (32 / 160) + 1 = 1 and a section covering 208–368.
                s = ((curPosMinus - 48 - 160) / 160) + 1;

                section = GenerateSection(false, 48 + 160 * s);

                Sections.Add(section);
            }

            while (Sections.Count < SectionsMaxCount)
                AddSection();
        }
    }
}
