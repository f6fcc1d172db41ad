namespace AlvoRo
{
	/// <summary>
	/// Kinds of map objects cut out of the shaped canvas by DetailSplitter. Not persisted.
	/// </summary>
	public enum ExplorableType
	{
		Room,
		InnerRoom,
		Hall,
		CenterHall,
		SemiHall,
		RombHall,
		JunctionHoriz,
		JunctionVert,
		WideLittleCorridorHoriz,
		WideLittleCorridorVert,
		WideSmallCorridorHoriz,
		WideSmallCorridorVert,
		WideLargeCorridorHoriz,
		WideLargeCorridorVert
	}
}
