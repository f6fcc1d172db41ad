using UnityEngine;

namespace AlvoRo
{
	/// <summary>
	/// On Start, puts the attached particle system's renderer in the Particles sorting layer.
	/// </summary>
	public class ParticleSortLayer : MonoBehaviour
	{
		void Start()
		{
			gameObject.GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingLayerName = @"Particles";
		}		
	}
}
