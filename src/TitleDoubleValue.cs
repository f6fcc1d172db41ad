/*
 * Holds a title Text on this object plus "current" and "next" child Texts. Each setter gives a
 * short shrink punch when the value changes. Init sets all three without animation.
 */
using AlvoRo;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TitleDoubleValue : MonoBehaviour
{
	private Text title;
	private Text current;
	private Text next;
	private int _index;

	public int index
	{
		set
		{
			_index = value;
		}
	}

	private void Awake()
	{
		title = GetComponent<Text>();
		current = transform.Find("current").GetComponent<Text>();
		next = transform.Find("next").GetComponent<Text>();
		// Both child texts start empty until Init or a setter fills them.
		current.text = next.text = "";
	}

	public void Init(string titleStr, string currentStr, string nextStr)
	{
		if (!titleStr.Equals(""))
		{
			title.text = titleStr;
		}
		current.text = currentStr;
		next.text = nextStr;
	}

	public string setTitle
	{
		set
		{
			// A differing value punches even when it is empty, though an empty value leaves the
			// title as it is.
			if (!title.text.Equals(value))
			{
				punch(title);
			}
			if (!value.Equals(""))
			{
				title.text = value;
			}
		}
	}

	public string setCurrent
	{
		set
		{
			if (!current.text.Equals(value))
			{
				punch(current);
			}
			current.text = value;
		}
	}

	public void extendCurrent()
	{
		// Adds 5 units each call, so repeated calls keep widening the field.
		current.rectTransform.sizeDelta += new Vector2(5, 0);
	}

	public string setNext
	{
		set
		{
			if (!next.text.Equals(value))
			{
				punch(next);
			}
			next.text = value;
			if (next.text.Equals(current.text))
			{
				// When the two texts match, next takes current's color.
				next.color = current.color;
			}
		}
	}

	void punch(Text field)
	{
		// The delay staggers rows: index 3 waits 0.2 s. The gameObject target lets OnDisable and
		// OnDestroy kill these tweens.
		field.GetComponent<RectTransform>().DOPunchScale(-Vector3.one / 10, 0.1f, 1).SetDelay(_index / 15.0f).SetTarget(gameObject);
	}

	private void OnDisable()
	{
		DOTween.Kill(gameObject);
	}

	private void OnDestroy()
	{
		DOTween.Kill(gameObject);
	}

	// Update is called once per frame
	void Update()
	{

	}
}
