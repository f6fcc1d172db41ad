/*
 * Picks the monster types for one room. The count is drawn from the current location's minimum and
 * maximum, inclusive, and each type is drawn uniformly from RaidData.Monsters.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlvoRo
{
    public static class BattleContentGenerator
    {
        public static List<Monster.MnType> Generate(RaidData data)
        {
            List<Monster.MnType> monsters = new List<Monster.MnType>();
            // The integer overload of Random.Range excludes its upper bound, so the + 1 keeps the
            // maximum reachable: min 2 and max 4 yield 2, 3 or 4.
            int monsterCount = Random.Range(data.CurrentLocation.MinMonstersInRoom, data.CurrentLocation.MaxMonstersInRoom + 1);

            // On the first level the drawn count is replaced, so a room there holds exactly one
            // monster.
            if(data.LevelNumber == 1)
                monsterCount = 1;

            for(int i = 0; i < monsterCount; i++)
            {
                Monster.MnType monster = data.Monsters[Random.Range(0, data.Monsters.Count)].Y.Type;
                monsters.Add(monster);
            }

            return monsters;
        }
    }
}
