/*
 * Plays a unit's sprite-sheet animation on a RawImage. Create instantiates the prefab (loaded from
 * Resources when none is given) and sets the keyword, which picks the sheet and works out the
 * frame count and size; it then starts one pass. Each pass advances the frame a fixed number of
 * times with a delay between steps. After the requested loops, the object may destroy itself and a
 * callback runs.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MonsterAnimation : MonoBehaviour
{
	[SerializeField]
	private AlvoRo.SpriteHolder holder;

	[SerializeField]
	private Material origMaterial;

	private int frames = 4;

	private float frameDelay = 0.15f;

	public RawImage image;

	public bool destroyOnFinish;

	public bool autoPlay;

	public Vector2 targetPos;

	private int frame;

	private Action onFinish;

	public string keyword { get; private set; }

	public static MonsterAnimation Create(string keyWord, Transform parent, Vector2 position, UnityEngine.Object _prefab = null, bool _destroyOnFinish = true)
	{
		if (_prefab == null)
		{
			_prefab = Resources.Load("Prefabs/MonsterAnimation");
		}
		GameObject animationObject = UnityEngine.Object.Instantiate(_prefab) as GameObject;
		MonsterAnimation monsterAnimation = animationObject.GetComponent<MonsterAnimation>();
		monsterAnimation.name = keyWord + "_animation";
		monsterAnimation.transform.SetParent(parent);
		monsterAnimation.transform.rotation = Quaternion.identity;
		monsterAnimation.targetPos = position;
		monsterAnimation.transform.localPosition = new Vector3(0f, 0f, -1f);
		RectTransform rectTransform = animationObject.GetComponent<RectTransform>();
		monsterAnimation.SetKeyword(keyWord);
		monsterAnimation.destroyOnFinish = _destroyOnFinish;
		monsterAnimation.Play();
		rectTransform.anchoredPosition = position;
		rectTransform.localScale = new Vector3(1f, 1f, 1f);
		return monsterAnimation;
	}

	public void SetKeyword(string _keyword)
	{
		Sprite sprite = holder.GetSprite("unit_" + _keyword);
		if (!(sprite == null))
		{
			// The material is copied on each call, so changing its texture scale leaves the shared
			// original untouched.
			image.material = UnityEngine.Object.Instantiate(origMaterial);
			keyword = _keyword;
			Rect textureRect = sprite.textureRect;
			image.texture = sprite.texture;
			Debug.Log("sprite.texture.width = " + textureRect.width);
			// Sheets exactly 120 pixels wide or wider than 128 get 5 frames, others 4. A 200-wide
			// sheet gives 5 frames 40 wide; a 128-wide sheet gives 4 frames 32 wide.
			frames = ((textureRect.width == 120f) ? 5 : ((!(textureRect.width <= 128f)) ? 5 : 4));
			image.rectTransform.sizeDelta = new Vector2(textureRect.width / frames, textureRect.height);
			Vector2 textureScale = new Vector2(1f / frames, 1f);
			image.material.SetTextureScale("_MainTex", textureScale);
			frame = 0;
		}
	}

	private void Start()
	{
		frame = 0;
		if (autoPlay)
		{
			Play(1, null);
		}
	}

	private void Update()
	{
	}

	public void Play(int loops = 1, Action _onFinish = null)
	{
		onFinish = _onFinish;
		frame = 0;
		// Stopping first means a new Play replaces any running sequence, and the replaced
		// sequence's onFinish is not called.
		StopAllCoroutines();
		StartCoroutine(PlayLoops(loops));
	}

	private IEnumerator PlayLoops(int loops = 1)
	{
		// Negative loop counts replay forever and never reach the destroy or the callback.
		if (loops < 0)
		{
			yield return StartCoroutine(Play());
			yield return StartCoroutine(PlayLoops(loops));
			yield break;
		}
		for (int i = 0; i < loops; i++)
		{
			yield return StartCoroutine(Play());
		}
		// Destroy takes effect at the end of the frame, so onFinish below still runs.
		if (destroyOnFinish)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
		onFinish?.Invoke();
	}

	private IEnumerator Play()
	{
		// One pass of 4 frames takes 0.6 s at 0.15 s per frame.
		for (int i = 0; i < frames; i++)
		{
			yield return new WaitForSeconds(frameDelay);
			nextFrame();
		}
	}

	private void nextFrame()
	{
		frame++;
		image.uvRect = new Rect(frame, 0f, 1f, 1f);
	}

	private void OnDestroy()
	{
		StopAllCoroutines();
	}
}
