/*
 * Formats bytes as two-digit uppercase hex after a lead string, separated by spaces, starting a
 * new line every 20 bytes.
 */
using System.Text;

namespace SOLNOTEC.Support
{
    public static class SOLNOTECDump
    {
        /// <summary>
        /// Each char is reduced to its low byte first.
        /// </summary>
        public static string Hex(string lead, string data)
        {
            return Hex(lead, SOLNOTECCopy.StringToBytes(data));
        }

        public static string Hex(string lead, byte[] data)
        {
            if (lead == null)
                lead = string.Empty;

            if (data == null || data.Length == 0)
                return lead;

            // Capacity estimate of three chars per byte plus two per line break. For example, 25
            // bytes give 2 blocks: 20 pairs, CRLF, then 5 pairs.
            int blocks = (data.Length + 20 - 1) / 20;
            var result = new StringBuilder(lead.Length + data.Length * 3 + blocks * 2);

            result.Append(lead);

            for (int i = 0; i < data.Length; i++)
            {
                if (i > 0)
                {
                    if (i % 20 == 0)
                        result.Append("\r\n");
                    else
                        result.Append(' ');
                }

                result.Append(data[i].ToString("X2"));
            }

            return result.ToString();
        }
    }
}
