namespace AlvoRo
{
	/// <summary>
	/// A table reader for ConfigLoader. TableKey selects the "#" headers it reads; Clear runs when
	/// the parser is added, and ParseLine gets every data row of its tables.
	/// </summary>
	public interface IConfigParser
	{
		string TableKey { get; }

		void Clear();

		void ParseLine(string[] parsed, string currentHeader);
	}
}
