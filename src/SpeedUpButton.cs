/*
 * Turns a seconds count into a short clock label shown on the button's image. Stop clears and
 * hides the label, and Awake calls it.
 */
using System;
using AlvoRo;
using UnityEngine;
using UnityEngine.UI;

public class SpeedUpButton : ButtonFeedback
{

	public Text text;

	protected override void Awake()
	{
		base.Awake();
		text = GetComponentInChildren<Text>();
		Stop();
	}

	public void SetSeconds(int sec)
	{
		this.enabled = false;
		TimeSpan t = TimeSpan.FromSeconds(sec);
		// The separator blinks: even seconds show ":", odd seconds show a space.
		string separator = (sec % 2 == 0) ? ":" : " ";
		string answer = "";
		if (Mathf.Floor((float)t.TotalMinutes) < 1)
		{
			answer = string.Format("00" + separator + "{0:00}", (float)t.TotalSeconds);
		}
		else if (Mathf.Floor((float)t.TotalHours) > 0)
		{
			// Shows hours:minutes with a fixed colon: 3725 s reads "01:02".
			answer = string.Format("{0:00}:{1:00}", Mathf.FloorToInt((float)t.TotalHours), t.Minutes);
		}
		else
		{
			answer = string.Format("{0:00}" + separator + "{1:00}", Mathf.FloorToInt(t.Minutes), t.Seconds);
		}
		text.text = answer;
		image.enabled = true;
	}

	void Update()
	{

	}

	public void Stop()
	{
		text.text = "";
		image.enabled = false;
		enabled = true;
	}
}
