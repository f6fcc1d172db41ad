using System.Collections.Generic;
using UnityEngine;

namespace AlvoRo {
	/// <summary>
	/// Stack-style pool: Get reactivates and removes the last stored object, or instantiates
	/// extendPref when the pool is empty, and ReturnObject deactivates an object and appends it.
	/// The duplicate check compares only with the top entry and still adds after logging.
	/// </summary>
	public class ObjectPool : MonoBehaviour{
		[SerializeField]
		private GameObject extendPref;
		[SerializeField]
		private List<GameObject> objects;

		public GameObject Get() {
			if(objects.Count == 0) {
				return Instantiate(extendPref);
			}
			GameObject obj = objects[objects.Count-1];
			objects.RemoveAt(objects.Count-1);
			obj.gameObject.SetActive(true);
			return obj;
		}

		public void ReturnObject(GameObject go) {
			if (objects.Count > 0 && objects[objects.Count - 1] == go) {
				Debug.LogError("Trying to destroy object that is already released to pool.");
			}
			go.gameObject.SetActive(false);
			objects.Add(go);
		}
	}
}
