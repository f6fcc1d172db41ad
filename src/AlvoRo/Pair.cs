namespace AlvoRo
{
	/// <summary>
	/// Mutable pair of fields; Clone copies X and Y into a new Pair.
	/// </summary>
	public class Pair<D, I>
	{
		public D X;
		public I Y;
		
		public Pair(D nD, I nI)
		{
			X = nD;
			Y = nI;
		}
		
		public Pair<D, I> Clone()
		{
			return new Pair<D, I>(X, Y);
		}
	}
}
