namespace AlvoRo
{
	/// <summary>
	/// What a store product gives and costs.
	/// </summary>
	public enum ProductTypes
	{
		None,
		Credits,
		Dna,
		Case
	}

	/// <summary>
	/// One row of the store table. A struct, so a failed lookup gives a default value whose inapp
	/// is null.
	/// </summary>
	public struct ProductDescription
	{
		public int id;
		public string key;
		public string inapp;
		public ProductTypes productType;
		public int productCount;
		public ProductTypes priceType;
		public int priceCount;
		public int USD;
	}
}
