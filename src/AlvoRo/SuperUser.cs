namespace AlvoRo
{
	/// <summary>
	/// Flags raised when the game reaches a point an outside driver can act on: a raid set up in
	/// RaidMenu, and a map shown with its difficulty logged.
	/// </summary>
	public static class SuperUser
	{
		public static bool readyToStartRaid;
		public static bool readyToCollectData;
	}
}
