/*
 * Shows a two-button dialog built from the Prefabs/DSPopup resource. Create fills in the texts,
 * and Start parents the dialog, sizes it to the message and plays the intro tweens. A press goes
 * through onPopUpCallBack: the matching callback runs first, then AnyCallback, then Close, whose
 * outro ends by destroying the object. While the dialog is alive it either blocks
 * AndroidInputManager (urgent) or registers back with it, and OnDestroy undoes that.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;


public class DSPopup : MonoBehaviour {
    [SerializeField] private RectTransform popupTransform = null, bg = null, fg = null, yesButton, noButton;
    [SerializeField] private Image fade;
    public Text titleText, messageText, yesText, noText;
    /// <summary>
    /// YesCallback or NoCallback runs first and AnyCallback after it; AnyCallback also runs on a
    /// dismissal through back.
    /// </summary>
    public Action YesCallback, NoCallback, AnyCallback;
    public Transform parent;
    public bool urgent = false;
    /// <summary>
    /// The pressed button, which Close keeps on screen to blink before it shrinks; it stays null
    /// when the dialog closes any other way.
    /// </summary>
    private RectTransform focusOn;

    /// <summary>
    /// Parenting waits for Start, so callbacks set on the returned popup before its first frame
    /// still take effect.
    /// </summary>
    public static DSPopup Create(string title, string message, string yes, string no, bool urgent = true, Transform parent = null) {
        DSPopup popup = (UnityEngine.Object.Instantiate(Resources.Load("Prefabs/DSPopup")) as GameObject).GetComponent<DSPopup>();
        popup.titleText.text = title;
        popup.messageText.text = message;
        popup.yesText.text = yes;
        popup.noText.text = no;
        popup.parent = parent;
        popup.urgent = urgent;
        return popup;
    }

    void Start() {
        if (parent == null) {
            Canvas canvas = FindObjectOfType<Canvas>();
            if (canvas != null) parent = canvas.transform;
        }

        // With no parent and no Canvas, the popup is never sized, animated or hooked into input.
        if (parent == null) return;

        transform.SetParent(parent);
        transform.localScale = transform.localPosition = Vector3.one;
        RectTransform rect = GetComponent<RectTransform>();
        rect.anchoredPosition = Vector2.zero;
        rect.sizeDelta = Vector2.zero;
        correctSize();
        appear();
        if (urgent) AndroidInputManager.blockedManager = true;
        else {
            AndroidInputManager.addEvent(back);
        }
    }


    void correctSize() {
        Vector2 originalsize = popupTransform.sizeDelta;
        Vector2 messageSize = new Vector2(messageText.preferredWidth, messageText.preferredHeight);
        RectTransform messageTransform = messageText.rectTransform;
        // The message height becomes its preferred height plus 5, and the panel height becomes
        // that plus 40, keeping its width; a message 100 units tall gives 105 and a panel of 145.
        messageTransform.sizeDelta = new Vector2(messageTransform.sizeDelta.x, messageSize.y + 5f);
        popupTransform.sizeDelta = new Vector2(originalsize.x, messageTransform.sizeDelta.y + 40f);
    }


    public static float GetWidthOfWord(Text text, string word) {
        float width = 0;
        CharacterInfo charInfo = new CharacterInfo();
        foreach (char c in word) {
            // The width is the sum of each character's advance at the Text's font size.
            text.font.GetCharacterInfo(c, out charInfo, text.fontSize);
            width += charInfo.advance;
        }
        return width;
    }


    void hideAll() {
        messageText.GetComponent<CanvasGroup>().alpha = 0f;
        titleText.rectTransform.localScale = noButton.localScale = yesButton.localScale = new Vector3(1, 0, 1);
        bg.localScale = fg.localScale = Vector2.zero;
        // Subtracting the current alpha keeps the fade colour's RGB and leaves alpha at exactly 0.
        fade.color -= new Color(0, 0, 0, fade.color.a);
    }

    void appear() {
        // Each end value is the prefab's authored scale, read before hideAll zeroes it, so the
        // tweens grow from hidden back to the layout; the delays stagger the title, message and
        // buttons.
        fade.DOFade(1f, 0.15f);
        fg.DOScale(fg.localScale, 0.4f).SetEase(Ease.OutCubic);
        bg.DOScale(bg.localScale, 0.4f).SetEase(Ease.OutBack);
        titleText.rectTransform.DOScaleY(1f, 0.25f);
        messageText.GetComponent<CanvasGroup>().DOFade(1, 0.3f).SetDelay(0.35f);
        yesButton.DOScale(yesButton.localScale, 0.1f).SetDelay(0.4f);
        noButton.DOScale(noButton.localScale, 0.1f).SetDelay(0.5f);
        hideAll();
    }


    public void onPopUpCallBack(string buttonIndex) {
        Debug.Log(buttonIndex);
        // Matching is case-insensitive; any other string runs no specific callback and leaves
        // focusOn null, but still closes.
        switch (buttonIndex.ToLower()) {
            case "yes":
                focusOn = yesButton;
                if (YesCallback != null)
                    YesCallback();
                break;
            case "no":
                focusOn = noButton;
                if (NoCallback != null)
                    NoCallback();
                break;
        }
        back();
    }


    void back() {
        if (AnyCallback != null)
            AnyCallback();
        Close();
    }


    public void Close() {
        // The buttons are disabled first so that a second press during the outro cannot fire the
        // callbacks again.
        yesButton.GetComponent<Button>().interactable = noButton.GetComponent<Button>().interactable = false;
        if (focusOn != yesButton) yesButton.DOScale(new Vector2(1f, 0f), 0.25f);
        if (focusOn != noButton) noButton.DOScale(new Vector2(1f, 0f), 0.25f);
        if (focusOn != null) {
            // The pressed button blinks between its colour and white in 3 steps of 0.05 s, then
            // shrinks after 0.2 s.
            Blinking b = focusOn.gameObject.AddComponent<Blinking>();
            Image img = focusOn.GetComponent<Image>();
            b.colors = new Color[] { img.color, Color.white, Color.white };
            b.time = 0.05f;
            b.steps = 3;
            focusOn.DOScale(new Vector2(1f, 0f), 0.25f).SetEase(Ease.OutCirc).SetDelay(0.2f);
        }
        fg.DOScale(Vector3.zero, 0.6f).SetEase(Ease.InCirc);
        bg.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InBack);
        titleText.rectTransform.DOScaleY(0f, 0.35f).SetDelay(0.1f);
        messageText.GetComponent<CanvasGroup>().DOFade(0f, 0.4f);
        // The 0.7 s fade is the longest tween, so destroying on its completion lets the other
        // outro tweens finish first.
        fade.DOFade(0f, 0.7f).OnComplete(() => {
            Destroy(gameObject);
        });
    }


    void OnDestroy() {
        if (urgent) AndroidInputManager.blockedManager = false;
        else AndroidInputManager.removeEvent(back);
    }


    public static void Create(string title, string message, bool important = false) {
        // Both labels read ok, and important becomes urgent.
        Create(title, message, "ok", "ok", important);
    }

    public static void CreateSystem(string title, string message, bool important = false) {
        Debug.Log(title + " : " + message);
    }
}
