/*
 * Computes the 16-bit checksum used with Posnet frames. It processes the bytes most significant
 * bit first, starting from a zero register.
 */
namespace Ellenia.Core.Gui.FiscalPrinter
{
    /// <summary>
    /// Suma kontrolna CRC-16/CCITT protokołu Posnet (wielomian 0x1021, wartość początkowa 0).
    /// </summary>
    public static class Crc16Ccitt
    {
        private const ushort Polynomial = 0x1021;

        public static ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = 0;

            foreach (var b in bytes)
            {
                // Each byte is XORed into the high half of the register, and then its eight bits
                // are shifted out one at a time.
                crc ^= (ushort)(b << 8);

                for (int i = 0; i < 8; i++)
                {
                    // The polynomial is XORed in only when a 1 bit leaves the top, so zero bytes
                    // keep a zero register at 0. An empty array therefore returns 0.
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ Polynomial) : (ushort)(crc << 1);
                }
            }

            return crc;
        }
    }
}
