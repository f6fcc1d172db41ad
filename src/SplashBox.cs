/*
 * Flashes a dark box on spawn with a slight scale pop. It then fades the alpha by the box's
 * distance from the anchor origin and destroys the box after 3 seconds.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SplashBox : MonoBehaviour
{
	[SerializeField]
	private Image image;

	[SerializeField]
	private RectTransform rect;

	private Vector2 pos;

	private void Start()
	{
		image.color = new Color(0f, 0f, 0f, 0f);
		image.DOColor(new Color(0.05f, 0.05f, 0.05f, 1f), 0.1f).SetEase(Ease.InOutCirc);
		image.DOColor(new Color(0f, 0f, 0f, 0.4f), 0.25f).SetDelay(0.1f).SetEase(Ease.InOutCirc);
		rect.DOScale(Vector2.one * 1.05f, 0.2f).SetEase(Ease.OutBack);
		DOVirtual.DelayedCall(0.35f, delegate
		{
			pos = rect.anchoredPosition;
			// Alpha is the square of distance over 60: at (60, 0) it is 1, and at (30, 0) it is
			// 0.25.
			float distance = Mathf.Sqrt(pos.x * pos.x + pos.y * pos.y) / 60f;
			image.DOColor(new Color(0f, 0f, 0f, distance * distance), 2f).SetEase(Ease.InOutCirc);
			rect.DOScale(Vector3.one, 0.2f);
		});
		DOVirtual.DelayedCall(3f, delegate
		{
			Object.Destroy(base.gameObject);
		});
	}

	private void Update()
	{
	}
}
