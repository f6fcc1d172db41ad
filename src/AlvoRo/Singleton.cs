/*
 * The static constructor creates the single T when Singleton<T> is first used, and Instance
 * returns it.
 */
using UnityEngine;

namespace AlvoRo
{
	public class Singleton<T> where T : new()
	{
		private static T instance;
		
		protected Singleton()
		{}
		
		static Singleton()
		{
			instance = new T();
		}
		
		public static T Instance
		{
			get{ return instance; }
		}
	}
}
