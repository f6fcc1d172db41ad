namespace AlvoRo
{
	/// <summary>
	/// What screens use of ScreenManager.
	/// </summary>
	public interface IScreenManager
	{
		void DeactivateScreen<T>() where T : CommonScreen;
	}
}
