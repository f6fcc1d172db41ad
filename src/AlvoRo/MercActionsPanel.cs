/*
 * Declares a CommonMenu subclass with one serialized label object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlvoRo
{
	public class MercActionsPanel : CommonMenu
	{
		[SerializeField] GameObject label;

		public void UpdateLabel(Mercenarie merc)
		{

		}
	}
}
