/*
 * Sets its own GameObject active whenever Awake runs.
 */
using UnityEngine;

namespace AlvoRo
{
	public class GameTypeDependedBehaviour : MonoBehaviour
	{
		[SerializeField]private bool activityOnPremium;
		
		void Awake()
		{
			this.gameObject.SetActive(true);
		}
	}
}
