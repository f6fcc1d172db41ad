/*
 * Caches the button's image, an "Icon" child, its text and Button component. setText keeps the
 * icon placed just right of the text's width.
 */
using AlvoRo;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeButton : MonoBehaviour
{
	Image icon;
	Image image;
	Text text;
	Button button;

	void Awake()
	{
		image = GetComponent<Image>();
		icon = transform.Find("Icon").GetComponent<Image>();
		text = GetComponentInChildren<Text>();
		button = GetComponent<Button>();
	}

	public void enableIcon(bool toEnable)
	{
		icon.gameObject.SetActive(toEnable);
	}

	public void setText(string txt)
	{
		text.text = txt;
		var rt = icon.GetComponent<RectTransform>();
		var x = text.preferredWidth / 2;
		// The icon goes at half the preferred width plus 3: text 40 wide puts it at x = 23.
		rt.anchoredPosition = new Vector2(x + 3, rt.anchoredPosition.y);
	}

	public string getText()
	{
		return text.text;
	}

	int CalculateLengthOfMessage(string message)
	{
		int totalLength = 0;

		var myFont = text.font;

		CharacterInfo characterInfo = new CharacterInfo();

		char[] arr = message.ToCharArray();

		foreach (char c in arr)
		{
			myFont.GetCharacterInfo(c, out characterInfo, text.fontSize, text.fontStyle);

			// Sums each glyph's advance for the text's font, size and style.
			totalLength += characterInfo.advance;
		}

		return totalLength;
	}

	public void enable(bool toEnable)
	{
		// Sets interactable and enabled together.
		button.interactable = button.enabled = toEnable;
	}

	public void setSprite(Sprite sprite)
	{
		image.sprite = sprite;
	}


	void Update()
	{

	}
}
