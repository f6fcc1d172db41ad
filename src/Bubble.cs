/*
 * Moves a UI bubble rightward across its parent bar while wobbling its size and height, keeps it
 * inside the bar's height, and pops it with a size tween when it reaches the bar's width. After
 * the pop, reset moves it back to just left of the start. A static counter shared by all bubbles
 * spreads their starting positions.
 */
using AlvoRo;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public class Bubble : MonoBehaviour
{
	private RectTransform parentBar;
	private RectTransform rect;
	private float halfSize;
	private float halfBarHeight;

	Vector2 defaultSize;

	void OnEnable()
	{
		if (parentBar == null)
		{
			parentBar = gameObject.transform.parent.GetComponent<RectTransform>();
		}
		if (rect == null)
		{
			rect = gameObject.GetComponent<RectTransform>();
		}
		// Each enable schedules arrange 0.1 s later, and arrange calls reset(true), so re-enabling
		// a bubble spreads it out again.
		DOVirtual.DelayedCall(0.1f, () =>
		{
			arrange();
		});
	}

	void arrange()
	{
		defaultSize = Vector2.one * 2;
		halfSize = defaultSize.x / 2;
		halfBarHeight = parentBar.sizeDelta.y / 2;
		reset(true);
	}

	float x
	{
		get { return rect.anchoredPosition.x; }
		set
		{
			var y = (defaultY + deltaY);
			var halfSize = rect.sizeDelta.y / 2;
			// This clamps y inside the bar with a 1-unit margin: a bar 10 high and a bubble 2 high
			// give y from -3 to 3.
			y = Mathf.Max(y, -halfBarHeight + halfSize + 1);
			y = Mathf.Min(halfBarHeight - halfSize - 1, y);

			rect.anchoredPosition = new Vector2(parentBar.anchoredPosition.x + value, y);
		}
	}

	private static int globalRandom = 0;

	public static int getGlobalRandom()
	{
		// Returns 1, 2, 3, 4, -1, 0 and then repeats, so first bubbles start anywhere from one
		// fifth left of the bar to four fifths along it.
		globalRandom++;
		if (globalRandom >= 5)
		{
			globalRandom = -1;
		}
		return globalRandom;
	}

	private float exactX = 0;
	float phase;
	float speed;
	float driftPeriod = 1;
	float deltaY;
	float defaultY;
	bool popping;

	void reset(bool initial = false)
	{
		phase = 0;
		speed = Random.Range(0.02f, 0.02f);
		driftPeriod = Random.Range(1f, 3f);
		defaultY = Random.Range(-2f, 2f) - 1;
		deltaY = 0;
		rect.sizeDelta = defaultSize;
		if (!initial)
		{
			exactX = -halfSize - Random.Range(0f, 1f);
		}
		else
		{
			exactX = (parentBar.sizeDelta.x / 5) * getGlobalRandom();
		}
		popping = false;
	}

	// Update is called once per frame
	void Update()
	{
		phase += speed;
		if (!popping)
		{
			rect.sizeDelta =
				 defaultSize
				 + Vector2.one * exactX / 10
				 + new Vector2(Mathf.RoundToInt(Mathf.Sin(phase) / 1), Mathf.RoundToInt(Mathf.Cos(phase * 1.1f) / 1)) * 0.5f;
			exactX += speed;
			deltaY = (Mathf.Sin(phase / driftPeriod * 1) * 3 + (Mathf.Cos(phase / driftPeriod * 1.1f) * (exactX / 25f)));
			// Snaps to quarter units: an exactX of 1.13 gives RoundToInt(4.52) = 5, and so 1.25.
			x = (Mathf.RoundToInt(exactX * 4)) / 4f;
			if (x >= parentBar.sizeDelta.x)
			{
				// popping holds this branch shut until reset(false) clears it when the pop tween
				// ends.
				popping = true;
				rect.DOSizeDelta(rect.sizeDelta * 2, Random.Range(0.15f, 0.3f), false)
				    .SetEase(Ease.InCirc)
				    .OnComplete(() =>
				    {
					    reset(false);
				    })
				    .SetTarget(gameObject);
			}
		}
	}
}
