/*
 * Converts text to and from a code page with one byte per character. Bytes below 0x80 map to the
 * same char, and bytes 0x80-0xFF index a 128-character table. Encoding uses a reverse dictionary
 * built once from that table, so every count method returns its input length.
 */
using System.Collections.Generic;
using System.Text;

namespace Ellenia.Core.Gui.FiscalPrinter
{
    /// <summary>
    /// Strona kodowa Mazovia drukarek protokołu Thermal: 0x00-0x7F jak ASCII, górna połowa jak CP437
    /// z polskimi literami w miejsce 17 znaków.
    /// </summary>
    public class MazoviaEncoding : Encoding
    {
        /// <summary>
        /// Character i of this string is byte 0x80 + i, so it must hold exactly 128 characters for
        /// decoding to cover every upper byte.
        /// </summary>
        private const string UpperHalf =
            "ÇüéâäàąçêëèïîćÄĄ" +
            "ĘęłôöĆûùŚÖÜ¢Ł¥śƒ" +
            "ŹŻóÓńŃźż¿⌐¬½¼¡«»" +
            "░▒▓│┤╡╢╖╕╣║╗╝╜╛┐" +
            "└┴┬├─┼╞╟╚╔╩╦╠═╬╧" +
            "╨╤╥╙╘╒╓╫╪┘┌█▄▌▐▀" +
            "αßΓπΣσµτΦΘΩδ∞φε∩" +
            "≡±≥≤⌠⌡÷≈°∙·√ⁿ²■\u00A0";

        private static readonly Dictionary<char, byte> _bytes = GetBytesMap();

        private static Dictionary<char, byte> GetBytesMap()
        {
            var map = new Dictionary<char, byte>();

            for (int i = 0; i < UpperHalf.Length; i++)
            {
                // A character listed twice would keep its later, higher byte, since the indexer
                // overwrites.
                map[UpperHalf[i]] = (byte)(0x80 + i);
            }

            return map;
        }

        public override int GetByteCount(char[] chars, int index, int count)
        {
            return count;
        }

        public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
        {
            for (int i = 0; i < charCount; i++)
            {
                var c = chars[charIndex + i];
                byte b;

                // Characters that are neither ASCII nor in the table become '?', so encoding never
                // throws and writes exactly one byte per char.
                bytes[byteIndex + i] = c < 0x80 ? (byte)c : _bytes.TryGetValue(c, out b) ? b : (byte)'?';
            }

            return charCount;
        }

        public override int GetCharCount(byte[] bytes, int index, int count)
        {
            return count;
        }

        public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
        {
            for (int i = 0; i < byteCount; i++)
            {
                var b = bytes[byteIndex + i];
                // Example: byte 0x86 gives UpperHalf[6], the table's seventh character.
                chars[charIndex + i] = b < 0x80 ? (char)b : UpperHalf[b - 0x80];
            }

            return byteCount;
        }

        public override int GetMaxByteCount(int charCount)
        {
            return charCount;
        }

        public override int GetMaxCharCount(int byteCount)
        {
            return byteCount;
        }
    }
}
