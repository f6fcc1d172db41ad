/*
 * A bar made of a middle image and two border images. Width resizes the middle and shows the
 * borders only for a positive width; while enabled, a coroutine alternates both sprite sets.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
	public class WhiteBar : MonoBehaviour 
	{
		[SerializeField] Image middle    = null;
		[SerializeField] Image leftBorder = null;
		[SerializeField] Image rightBorder = null;

		[SerializeField] Sprite middleSprite1 = null;
		[SerializeField] Sprite middleSprite2 = null;
		[SerializeField] Sprite borderSprite1 = null;
		[SerializeField] Sprite borderSprite2 = null;

		float width;

		public float Width
		{
			set
			{
				width = value;
				middle.rectTransform.sizeDelta = new Vector2(width, middle.rectTransform.sizeDelta.y);
				// Both borders show only for a positive width; e.g. 0 hides both.
				leftBorder.gameObject.SetActive(width > 0);
				rightBorder.gameObject.SetActive(width > 0);
			}
			get
			{
				return width;
			}
		}

		void OnEnable()
		{
			StartCoroutine(ProcessBlick());
		}

		IEnumerator ProcessBlick()
		{
			while(true)
			{
				middle.sprite = middleSprite1;
				leftBorder.sprite = borderSprite1;
				rightBorder.sprite = borderSprite1;

				// Each sprite set shows for 0.1s of scaled time, a 0.2s cycle.
				yield return new WaitForSeconds(0.1f);

				middle.sprite = middleSprite2;
				leftBorder.sprite = borderSprite2;
				rightBorder.sprite = borderSprite2;

				yield return new WaitForSeconds(0.1f);
			}
		}
	}
}
