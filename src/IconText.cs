/*
 * Sets the sprite and text of the first Image and Text found among the object's children, looking
 * them up on the first Set call and caching them.
 */
using UnityEngine;
using UnityEngine.UI;

public class IconText : MonoBehaviour
{
	private Image image;

	private Text textField;

	private void Start()
	{
	}

	private void Update()
	{
	}

	private void Init()
	{
		if (image == null)
		{
			image = GetComponentInChildren<Image>();
		}
		if (textField == null)
		{
			textField = GetComponentInChildren<Text>();
		}
	}

	public void Set(Sprite sprite, string text)
	{
		Init();
		image.sprite = sprite;
		textField.text = text;
	}

	public void Set(string text)
	{
		Init();
		textField.text = text;
	}
}
