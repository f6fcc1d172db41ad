using System.Text;

namespace AlvoRo
{
	public static class StringExtensions
	{
		/// <summary>
		/// The bytes of a cloud save; CloudSaver reads them back with the same Encoding.Default.
		/// </summary>
		public static byte[] ToBytes(this string value)
		{
			return Encoding.Default.GetBytes(value);
		}
	}
}
