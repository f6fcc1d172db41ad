/*
 * Describes what one room holds: its room id, a content category and an id string. ToString and
 * Parse use the same space-separated field order, so content written as text can be rebuilt from
 * its split fields.
 */
using System;

namespace AlvoRo
{
    public class Content
    {
        public enum CnType : byte
        {
            Empty = 0,
            Start,
            Finish,
            Ambush,
            Corpse,
            Item,
            Box,
            AmmoTerminal,
            HealTerminal
        }

        public int RoomId { get; private set; }
        public CnType Type { get; private set; }
        public string ContentId { get; private set; }

        public Content(int roomId, CnType type, string contentId)
        {
            RoomId = roomId;
            Type = type;
            ContentId = contentId;
        }

        /// <summary>
        /// Clears the category and id but keeps RoomId, so the entry stays bound to its room.
        /// </summary>
        public void MakeEmpty()
        {
            Type = CnType.Empty;
            ContentId = string.Empty;
        }

        public void MakeItem(string nContentId)
        {
            Type = CnType.Item;
            ContentId = nContentId;
        }

        public override string ToString()
        {
            // Writes the numeric enum value, e.g. room 4 with Item and id "x" gives "4 5 x".
            return RoomId + " " + (byte)Type + " " + ContentId;
        }

        public static Content Parse(string[] source)
        {
            // Expects at least three fields in the order ToString writes them; the second is
            // converted to int and cast to CnType.
            return new Content(Convert.ToInt32(source[0]), (CnType)Convert.ToInt32(source[1]), source[2]);
        }
    }
}
