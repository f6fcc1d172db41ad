/*
 * One row of the card's perk list, setting its icon by sprite name from its SpriteHolder and its
 * description text; Start and Update do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace AlvoRo
{
    public class PerkLine : MonoBehaviour
    {
        [SerializeField] Image icon;
        [SerializeField] Text desc;

        [SerializeField] SpriteHolder spriteHolder;

        void Start()
        {
            
        }

        void Update()
        {

        }

        public void setSpriteName(string spriteName)
        {
            icon.sprite = spriteHolder.GetSprite(spriteName);
        }

        public void setDesc(string str)
        {
            desc.text = str;
        }

    }
}
