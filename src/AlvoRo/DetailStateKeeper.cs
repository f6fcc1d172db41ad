/*
 * Records which map object ids have been explored. OnMapObjectExplored is raised once per id, the
 * first time ExploreRoom sees it, and PrepareForNextUse forgets all ids without raising anything.
 */
using System;
using System.Collections.Generic;

namespace AlvoRo
{
    public class DetailStateKeeper
    {
        /// <summary>
        /// Starts with an empty handler so that raising it needs no null check.
        /// </summary>
        public event Action<int> OnMapObjectExplored = (a) => { };

        private List<int> ExploredRooms;

        public DetailStateKeeper()
        {
            ExploredRooms = new List<int>();
        }

        public bool IsRoomExplored(int id)
        {
            return ExploredRooms.Contains(id);
        }

        public void ExploreRoom(int id)
        {
            if(!ExploredRooms.Contains(id))
            {
                ExploredRooms.Add(id);
                OnMapObjectExplored(id);
            }
        }

        public void PrepareForNextUse()
        {
            ExploredRooms.Clear();
        }
    }
}
