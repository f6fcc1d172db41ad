namespace AlvoRo
{
	/// <summary>
	/// How the game scene starts: the hub, or straight into the guided first raid.
	/// </summary>
	public enum GameStartType
	{
		NormalStart,
		FirstRaid
	}
}
