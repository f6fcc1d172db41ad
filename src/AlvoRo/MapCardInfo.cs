namespace AlvoRo
{
	/// <summary>
	/// What a world map card gives: any (a random common card), a location id, a monster, item,
	/// weapon or mercenarie type name, or an amount of credits.
	/// </summary>
	public enum MapCardType
	{
		any,
		location,
		monster,
		item,
		credits,
		weapon,
		mercenarie
	}

	/// <summary>
	/// One card handed out for a finished raid: Id is its kind, Type the value it names.
	/// </summary>
	public class MapCardInfo
	{
		public MapCardType Id { get; private set; }
		public string Type { get; private set; }

		public MapCardInfo(MapCardType id, string type)
		{
			Id = id;
			Type = type;
		}
	}
}
