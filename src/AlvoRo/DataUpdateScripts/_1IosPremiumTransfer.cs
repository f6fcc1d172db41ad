/*
 * Data update version 1 with priority 0; its Run changes nothing.
 */
using UnityEngine;

namespace AlvoRo.DataUpdateScripts
{
	public class _1IosPremiumTransfer: IDataUpdateScript
	{
		public int DataVersion {get{ return 1;}}
		
		public int Priority {get{return 0;}}
		
		public void Run()
		{

		}
	}
}
