/*
 * Animates the height of a border frame that persists across scene loads, together with a flashing
 * light line, and can slide the side borders in at start. animateHeightTo tweens the height over
 * 0.25 s. A nonzero height stretches the line and fades it out. A height of zero waits 0.15 s,
 * then collapses a bright line, with an optional sound.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class StartupBorders : MonoBehaviour {
	private RectTransform rect;
	[SerializeField] private RectTransform lightLine;
	[SerializeField] private RectTransform leftBorder;
	[SerializeField] private RectTransform rightBorder;
	public bool animateHorisontalBorders;

	void Start() {
		rect = GetComponent<RectTransform>();
		lightLine.gameObject.SetActive(false);
		DontDestroyOnLoad(gameObject);

		if (animateHorisontalBorders) {
			doAnimateHorisontalBorders();
		}
	}

	/// <summary>
	/// Searches the scene on every access and returns null when no instance exists.
	/// </summary>
	public static StartupBorders Instance {
		get { return FindObjectOfType<StartupBorders>(); }
	}

	// Update is called once per frame
	void Update() {
	}

	public void animateHeightTo(float value, bool sound = false) {
		var lightImage = lightLine.GetComponent<Image>();

		rect.DOSizeDelta(new Vector2(rect.sizeDelta.x, value), 0.25f)
			.SetEase(Ease.InOutSine)
			.SetTarget(gameObject);

		if (value != 0) {
			lightLine.gameObject.SetActive(true);
			lightLine.localScale = new Vector3(1, 0, 1);
			lightLine.DOScaleY(Screen.height * 1.2f, 0.2f)
				.SetTarget(gameObject);

			lightImage.DOFade(0, 0.45f).SetTarget(gameObject);
		}

		DOVirtual.DelayedCall(0.15f, () => {
			if (value == 0) {
				lightLine.gameObject.SetActive(true);
				// Subtracting the current alpha sets it to 0, so the fade to 1 starts from
				// transparent.
				lightImage.color -= new Color(0, 0, 0, lightImage.color.a);
				lightLine.localScale = new Vector3(1, 20, 1);
				lightLine.DOScaleY(0, 0.2f)
					.SetTarget(gameObject);

				lightImage.DOFade(1, 0.1f)
					.SetTarget(gameObject);
			}
			if (sound) {
				AudioClip clip = Resources.Load("Sounds/UI/borders_open") as AudioClip;
				Audio.Instance.playAudioClip(clip, 0.15f);
			}
		}).SetTarget(gameObject);
	}

	private void doAnimateHorisontalBorders() {
		// From() starts each border 200 units out and moves it back to its placed position.
		leftBorder.DOAnchorPosX(-200f, 0.5f, true).From();
		rightBorder.DOAnchorPosX(200f, 0.5f, true).From();
	}

	void OnDestroy() {
		DOTween.Kill(gameObject);
	}
}
