/*
 * Looks up sprites from a serialized list by exact, case-sensitive name, at random, or by index.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace AlvoRo
{
    public class SpriteHolder : MonoBehaviour
    {
        [SerializeField]
        private List<Sprite> sprites;

        /// <summary>
        /// Returns false when no name matches, including for a null name; the first match wins.
        /// </summary>
        public bool TryGetSprite(string spriteName, out Sprite sprite)
        {
            sprite = sprites.Find(s => s.name.Equals(spriteName, System.StringComparison.Ordinal));
            return sprite != null;
        }

        public Sprite GetSprite(string spriteName)
        {
            // A null name returns null without logging, while an unknown name logs an error and
            // then returns null.
            if (spriteName == null)
            {
                return null;
            }
            var sprite = sprites.FirstOrDefault(s => s.name.Equals(spriteName, System.StringComparison.Ordinal));
            if (sprite == null)
            {
                Debug.LogError("Sprite not found: " + spriteName, this);
            }
            return sprite;
        }

        public Sprite GetRandomSprite()
        {
            if (sprites.Count != 0) {
                // Random.Range with int arguments excludes the upper bound, so each index from 0
                // to Count-1 is equally likely.
                return sprites[Random.Range(0, sprites.Count)];
            }
            return null;
        }

        public Sprite GetRandomSprite(string[] exceptSpritesNames)
        {
            // A null exclusion list uses all sprites; otherwise every sprite whose name equals an
            // excluded name is removed first, and null comes back when none remain.
            List<Sprite> filteredSprites = exceptSpritesNames == null ? sprites : sprites.FindAll(
                s => {return !System.Array.Exists(exceptSpritesNames, ex => { return s.name.Equals(ex, System.StringComparison.Ordinal); }); });
            if (filteredSprites.Count != 0) {
                return filteredSprites[Random.Range(0, filteredSprites.Count)];
            }
            return null;
        }

        public Sprite this[int index]
        {
            get
            {
                // Only an index at or past the end yields null.
                if (index >= sprites.Count)
                {
                    return null;
                }
                return sprites[index];
            }
        }
    }
}
