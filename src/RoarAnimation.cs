/*
 * Spawns copies of a block prefab in expanding diamond rings around the centre, then destroys the
 * whole object after 3 seconds. Each step places blocks where the grid indices sum to the step
 * number, mirrored into all four quadrants. It then waits and starts the next step, up to step 8.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class RoarAnimation : MonoBehaviour
{
	private int currentStep;

	private float delay = 0.05f;

	private int maxStep = 8;

	[SerializeField]
	private Object Initial;

	private Vector2 cellSize;

	private void Start()
	{
		cellSize = new Vector2(38f, 40f);
		StopAllCoroutines();
		StartCoroutine(animate());
	}

	private IEnumerator animate()
	{
		StartCoroutine(step());
		yield return new WaitForSeconds(3f);
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private IEnumerator step()
	{
		// The counter is incremented before use, so steps run from 1 to 8 and the centre cell gets
		// no block.
		currentStep++;
		for (int i = 0; i <= maxStep; i++)
		{
			for (int j = 0; j <= maxStep; j++)
			{
				if (i + j == currentStep)
				{
					addBlock(new Vector2(i * cellSize.x, j * cellSize.y));
					// On the axes, where i or j is 0, two mirrored copies land on the same spot.
					addBlock(new Vector2(-i * cellSize.x, j * cellSize.y));
					addBlock(new Vector2(i * cellSize.x, -j * cellSize.y));
					addBlock(new Vector2(-i * cellSize.x, -j * cellSize.y));
				}
			}
		}
		yield return new WaitForSeconds(delay);
		// The delay grows each step: 0.05, 0.057, 0.064 s and so on.
		delay += 0.007f;
		if (currentStep < maxStep)
		{
			StartCoroutine(step());
		}
	}

	private void addBlock(Vector2 pos)
	{
		GameObject block = UnityEngine.Object.Instantiate(Initial as GameObject);
		block.transform.SetParent(base.transform);
		block.transform.localScale = Vector3.one;
		block.transform.localPosition = Vector3.zero;
		block.GetComponent<RectTransform>().anchoredPosition = pos;
	}

	private void Update()
	{
	}
}
