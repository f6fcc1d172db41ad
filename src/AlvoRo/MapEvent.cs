namespace AlvoRo
{
	/// <summary>
	/// A raid's map event, drawn from the location's event weights. NONE is 0, the value an empty
	/// event list gives; the debug rotation in RaidMenu steps through the values in this order and
	/// wraps from PLUSMAX1EXP, the last one, back to NONE.
	/// </summary>
	public enum MapEvent
	{
		NONE = 0,
		Carnage,
		Boxes,
		ToxicGas,
		SuperArmor,
		PLUSMAX1EXP
	}
}
