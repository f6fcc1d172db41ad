namespace AlvoRo
{
	/// <summary>
	/// A one-time fix of saved data. DataUpdateScriptsExecutor runs each script whose DataVersion
	/// is above the stored one, in version order, for the given Priority.
	/// </summary>
	public interface IDataUpdateScript
	{
		int DataVersion { get; }

		int Priority { get; }

		void Run();
	}
}
