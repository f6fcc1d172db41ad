using UnityEngine;

namespace AlvoRo
{
	/// <summary>
	/// One scene object per type, reached through Instance. Awake stores the object; a subclass
	/// that hides Awake without calling the base is found in the scene on first use instead.
	/// Instance is null while no such object exists; nothing is created here.
	/// </summary>
	public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T instance;

		public static T Instance
		{
			get
			{
				// A destroyed object compares equal to null, so a scene change clears it too.
				if (instance == null)
				{
					instance = FindObjectOfType<T>();
				}
				return instance;
			}
		}

		protected virtual void Awake()
		{
			instance = this as T;
		}
	}
}
