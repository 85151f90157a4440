using System.Text;

namespace DropPrintCS
{
    /// <summary>
    /// Turns the e-mail tool's unlock token into one command-line-safe word: the UTF-8 bytes,
    /// each mixed with a repeating key, written as hexadecimal digits.
    /// </summary>
    public class Crypting
    {
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("DropPrintCS");

        public string Crypt(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            var result = new StringBuilder(bytes.Length * 2);
            for (int i = 0; i < bytes.Length; i++)
            {
                result.Append((bytes[i] ^ Key[i % Key.Length]).ToString("X2"));
            }
            return result.ToString();
        }
    }
}
