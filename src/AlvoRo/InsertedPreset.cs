/*
 * A preset placed at a grid position, holding its own joint lists and the joints already used for
 * connections. One constructor copies the joints from a preset. The other rebuilds the instance
 * from the space-separated tokens that ToString writes, restoring only the preset, the position
 * and the used joints; it does not assign HorizontalJoints or VerticalJoints.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlvoRo
{
    public class InsertedPreset
    {
        public readonly Preset OriginalPreset;
        /// <summary>
        /// The only mutable reference here, so the position can be changed after creation.
        /// </summary>
        public Pair<int, int> Position;
        public readonly List<Pair<int, int>> HorizontalJoints;   // кол-во элементов по вертикали
        public readonly List<Pair<int, int>> VerticalJoints;     // кол-во элементов по горизонтали
        public readonly List<Pair<int, int>> UsedHorizontalJoints;
        public readonly List<Pair<int, int>> UsedVerticalJoints;

        /// <summary>
        /// Counts all joints taken from the preset, used or not.
        /// </summary>
        public int TotalJointsCount
        {
            get{ return HorizontalJoints.Count + VerticalJoints.Count; }
        }
        
        public InsertedPreset(Preset preset, Pair<int, int> pos)
        {
            OriginalPreset = preset;
            Position = pos;

            HorizontalJoints = new List<Pair<int, int>>();
            VerticalJoints = new List<Pair<int, int>>();
            UsedHorizontalJoints = new List<Pair<int, int>>();
            UsedVerticalJoints = new List<Pair<int, int>>();

            foreach(Pair<int, int> j in OriginalPreset.HorizontalJoints)
                HorizontalJoints.Add(j.Clone());

            foreach(Pair<int, int> j in OriginalPreset.VerticalJoints)
                VerticalJoints.Add(j.Clone());
        }

        /// <summary>
        /// Token layout: preset id, x, y, used horizontal count h, used vertical count v, then h
        /// pairs and v pairs. For example, "7 10 20 1 0 3 4" gives preset 7 at (10, 20) with one
        /// used horizontal joint (3, 4). Single throws unless exactly one preset has the id, and
        /// Convert.ToInt32 throws on a non-numeric token.
        /// </summary>
        public InsertedPreset(string[] unparsed, List<Preset> presets)
        {
            int index = 0;
            int id = Convert.ToInt32(unparsed[index++]); // 0
            
            OriginalPreset = presets.Single(preset => preset.Id == id);
            Position = new Pair<int, int>(Convert.ToInt32(unparsed[index++]), Convert.ToInt32(unparsed[index++])); // 1 - 2


            UsedHorizontalJoints = new List<Pair<int, int>>();
            UsedVerticalJoints = new List<Pair<int, int>>();

            int usedHorizJoints = Convert.ToInt32(unparsed[index++]); // 3
            int usedVertJoints = Convert.ToInt32(unparsed[index++]); // 4
            
            for(int i = 0; i < usedHorizJoints; i++)
            {
                UsedHorizontalJoints.Add(new Pair<int, int>(Convert.ToInt32(unparsed[index++]), 
                                                            Convert.ToInt32(unparsed[index++])));
            }
                                               
            for(int i = 0; i < usedVertJoints; i++)
            {
                UsedVerticalJoints.Add(new Pair<int, int>(Convert.ToInt32(unparsed[index++]), 
                                                          Convert.ToInt32(unparsed[index++])));
            }
        }


        /// <summary>
        /// Writes the token order that the parsing constructor reads, so a string split on spaces
        /// rebuilds the used joints.
        /// </summary>
        public override string ToString()
        {
            string dataToSend = OriginalPreset.Id + " " 
                                + Position.X + " " 
                                + Position.Y + " " 
                                + UsedHorizontalJoints.Count + " " 
                                + UsedVerticalJoints.Count;

            foreach(Pair<int, int> joint in UsedHorizontalJoints)
                dataToSend += " " + joint.X + " " + joint.Y;

            foreach(Pair<int, int> joint in UsedVerticalJoints)
                dataToSend += " " + joint.X + " " + joint.Y;

            return dataToSend;
        }
    }
}
