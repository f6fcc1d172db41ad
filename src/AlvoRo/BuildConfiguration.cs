namespace AlvoRo
{
	/// <summary>
	/// What this build is: a release build (no FPS label, no debug menu) of the free store version
	/// (shop, ads and support links on), at the version of the newest update flag in Loader.
	/// </summary>
	public static class BuildConfiguration
	{
		public const bool Release = true;

		public const bool Premium = false;

		/// <summary>
		/// Stored in the "Game.version" pref on every start.
		/// </summary>
		public const string CurrentVersion = "1.2.50";

		/// <summary>
		/// Shown in the credits and the support mail subject: the version plus the build flavour,
		/// so a development or premium build can be told apart in a report.
		/// </summary>
		public const string CurrentVersionFull = CurrentVersion + (Release ? "" : " dev") + (Premium ? " premium" : "");
	}
}
