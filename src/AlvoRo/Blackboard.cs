/*
 * Keeps a serialized set of objects alive across scene loads and returns the first component of a
 * requested type found on them, searching in array order, or null.
 */
using UnityEngine;

namespace AlvoRo
{
    public class Blackboard : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] objects;

        void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        public T GetObject<T>() where T : MonoBehaviour
        {
            foreach (var obj in objects)
            {
                var component = obj.GetComponent<T>();

                if (component != null)
                    return component;
            }

            return null;
        }
    }
}
