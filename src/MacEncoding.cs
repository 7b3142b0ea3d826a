using System.Text;

namespace PocketTopo
{
	/// <summary>
	/// Mac Roman, the text encoding of Toporobot files. The framework has it as code page 10000,
	/// and every call is handed on to that.
	/// </summary>
	internal class MacEncoding : Encoding
	{
		static readonly Encoding mac = Encoding.GetEncoding(10000);

		public override int GetByteCount(char[] chars, int index, int count)
		{
			return mac.GetByteCount(chars, index, count);
		}

		public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
		{
			return mac.GetBytes(chars, charIndex, charCount, bytes, byteIndex);
		}

		public override int GetCharCount(byte[] bytes, int index, int count)
		{
			return mac.GetCharCount(bytes, index, count);
		}

		public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
		{
			return mac.GetChars(bytes, byteIndex, byteCount, chars, charIndex);
		}

		public override int GetMaxByteCount(int charCount)
		{
			return mac.GetMaxByteCount(charCount);
		}

		public override int GetMaxCharCount(int byteCount)
		{
			return mac.GetMaxCharCount(byteCount);
		}
	}
}
