/*
 * Converts between strings and bytes one char per byte, and expands \xNN hex escapes in text into
 * single chars. ToBinaryString yields chars 0..255 that StringToBytes turns into the same byte
 * values, so text can carry raw bytes.
 */
using System.Text;

namespace SOLNOTEC.Support
{
    public static class SOLNOTECCopy
    {
        public static string BytesToString(byte[] data)
        {
            // Each byte becomes the char with the same code, 0..255; null gives an empty string.
            if (data == null)
                return string.Empty;

            char[] cs = new char[data.Length];
            for (int i = 0; i < data.Length; i++)
                cs[i] = (char)data[i];

            return new string(cs);
        }

        /// <summary>
        /// Keeps only the low 8 bits of each char, so chars above 255 are truncated; null gives an
        /// empty array.
        /// </summary>
        public static byte[] StringToBytes(string data)
        {
            if (data == null)
                return new byte[0];

            byte[] b = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
                b[i] = (byte)data[i];

            return b;
        }

        /// <summary>
        /// Exactly two hex digits in either case follow \x, so "A\x0dB" gives A, char 13, B, and
        /// "\x414" gives char 0x41 then '4'. An invalid or cut-off escape such as "\xG1" or a
        /// trailing "\x4" is copied as text.
        /// </summary>
        public static string ToBinaryString(string input)
        {
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            var sb = new StringBuilder(input.Length);
            for (int i = 0; i < input.Length; i++)
            {
                if (input[i] == '\\' && i + 3 < input.Length && input[i + 1] == 'x')
                {
                    int hi = hexValue(input[i + 2]);
                    int lo = hexValue(input[i + 3]);

                    if (hi >= 0 && lo >= 0)
                    {
                        sb.Append((char)((hi << 4) | lo));
                        i += 3;
                        continue;
                    }
                }
                sb.Append(input[i]);
            }
            return sb.ToString();
        }

        private static int hexValue(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;

            return -1;
        }
    }
}
