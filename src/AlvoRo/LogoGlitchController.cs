using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
	/// <summary>
	/// A short glitch on the image it sits on: a few quick sideways jumps and flickers, then back
	/// to its place at full alpha. A new call cuts the running one short.
	/// </summary>
	public class LogoGlitchController : MonoBehaviour
	{
		private const int Jumps = 6;
		private const float JumpTime = 0.04f;
		private const float MaxShift = 8f;

		private Image image;
		private Vector3 basePosition;

		private void Awake()
		{
			image = GetComponent<Image>();
			basePosition = transform.localPosition;
		}

		public void animate()
		{
			DOTween.Kill(gameObject, false);
			transform.localPosition = basePosition;

			Sequence glitch = DOTween.Sequence().SetTarget(gameObject);
			for (int i = 0; i < Jumps; i++)
			{
				glitch.Append(transform.DOLocalMoveX(basePosition.x + Random.Range(-MaxShift, MaxShift), JumpTime).SetTarget(gameObject));
				if (image != null)
				{
					glitch.Append(image.DOFade(Random.Range(0.3f, 1f), JumpTime / 2).SetTarget(gameObject));
				}
			}
			glitch.Append(transform.DOLocalMoveX(basePosition.x, JumpTime).SetTarget(gameObject));
			if (image != null)
			{
				glitch.Append(image.DOFade(1f, JumpTime).SetTarget(gameObject));
			}
		}

		private void OnDestroy()
		{
			DOTween.Kill(gameObject);
		}
	}
}
