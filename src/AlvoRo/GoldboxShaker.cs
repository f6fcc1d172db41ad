/*
 * Shakes the goldbox sideways for half a second, ignoring calls while a shake runs; the tween
 * targets this object, which kills it on destroy.
 */
using UnityEngine;
using DG.Tweening;

namespace AlvoRo
{
	public class GoldboxShaker : MonoBehaviour
	{
	    [SerializeField] Transform goldbox;

	    bool isWorking;
	    
		public void Shake()
		{
			if(isWorking) return;
			isWorking = true;

			goldbox.DOShakePosition(0.5f, new Vector3(10, 0, 0), 15, 0)
			  	   .OnComplete(() => { isWorking = false; })
			       .SetTarget(gameObject);
		}

		private void OnDestroy()
    	{
      		DG.Tweening.DOTween.Kill(gameObject);
    	}
	}
}
