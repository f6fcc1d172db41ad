/*
 * Replaces a Text's content with a localized string and rewrites it whenever the language changes.
 * The lookup key is textKey, or the text already shown at Start when textKey is empty;
 * OnLangChanged performs the lookup and write, and is subscribed in Start and removed in
 * OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
    public class AutoTranslate : MonoBehaviour
    {

        [SerializeField] Text cashedText = null;
        [SerializeField] string textKey = null;
        public bool checkLineBreaks = false;

        // Use this for initialization
        void Start()
        {
            Text txt = cashedText != null ? cashedText : GetComponent<Text>();
            // An empty key makes the Text's authored content the key.
            if (textKey.Equals(""))
                textKey = txt.text;

            OnLangChanged();
            Singleton<LocalizationManager>.Instance.OnLangChanged += OnLangChanged;
        }

        void OnDestroy()
        {
            Singleton<LocalizationManager>.Instance.OnLangChanged -= OnLangChanged;
        }

        void OnLangChanged()
        {
            Text txt = cashedText != null ? cashedText : GetComponent<Text>();
            string txtToSet = Singleton<LocalizationManager>.Instance.Get(textKey);
            if (checkLineBreaks)
            {
                // Each '#' becomes a newline, e.g. "A#B" shows on two lines.
                txtToSet = txtToSet.Replace("#", "\n");
            }
            txt.text = txtToSet;
        }
    }

}
