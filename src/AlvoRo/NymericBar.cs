/*
 * A label made of an optional icon and a coloured value. The four Init overloads each set a
 * different subset: value with icon, string value with icon, icon alone, or value alone.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
    public class NymericBar : MonoBehaviour
    {
        [SerializeField] Image icon = null;
        [SerializeField] Text value = null;
        [SerializeField] SpriteHolder dmgSpHolder = null;

        public RectTransform rectTransform
        {
            // Fetched with GetComponent on every access.
            get { return GetComponent<RectTransform>(); }
        }

        public void Init(string iconName, int val, Color valColor)
        {
            value.text = val.ToString();
            value.color = valColor;
            icon.gameObject.SetActive(true);

            // An empty name shows the icon but keeps its current sprite.
            if (!iconName.Equals(""))
                icon.sprite = dmgSpHolder.GetSprite(iconName);
        }

        public void Init(string iconName, string val, Color valColor)
        {
            value.text = val;
            value.color = valColor;
            icon.gameObject.SetActive(true);

            // Unlike the int overload, the sprite is looked up even for an empty name.
            icon.sprite = dmgSpHolder.GetSprite(iconName);
        }

        public void Init(string iconName)
        {
            icon.gameObject.SetActive(true);
            icon.sprite = dmgSpHolder.GetSprite(iconName);
        }

        /// <summary>
        /// Leaves the icon as it is, neither shown nor hidden.
        /// </summary>
        public void Init(string val, Color valColor)
        {
            value.text = val;
            value.color = valColor;
        }

        /// <summary>
        /// World-space position of the icon, not of the bar.
        /// </summary>
        public float getIconX()
        {
            return icon.transform.position.x;
        }

        public float getIconY()
        {
            return icon.transform.position.y;
        }
    }
}
