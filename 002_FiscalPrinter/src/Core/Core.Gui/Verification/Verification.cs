using System.Linq;

namespace Ellenia.Core.Gui.Verification
{
    /// <summary>
    /// Sprawdzenie numeru NIP (10 cyfr, cyfra kontrolna: suma ważona wagami 6,5,7,2,3,4,5,6,7 modulo 11).
    /// </summary>
    public static class Nip
    {
        private static readonly int[] Weights = { 6, 5, 7, 2, 3, 4, 5, 6, 7 };

        public static bool IsValid(string value)
        {
            string nip = Digits.Clean(value);
            if (nip == null || nip.Length != 10)
                return false;

            int control = Weights.Select((w, i) => w * (nip[i] - '0')).Sum() % 11;
            return control != 10 && control == nip[9] - '0';
        }
    }

    /// <summary>
    /// Sprawdzenie numeru REGON (9 cyfr: wagi 8,9,2,3,4,5,6,7; 14 cyfr: wagi 2,4,8,5,0,9,7,3,6,1,2,4,8; reszta 10 oznacza 0).
    /// </summary>
    public static class Regon
    {
        private static readonly int[] Weights9 = { 8, 9, 2, 3, 4, 5, 6, 7 };
        private static readonly int[] Weights14 = { 2, 4, 8, 5, 0, 9, 7, 3, 6, 1, 2, 4, 8 };

        public static bool IsValid(string value)
        {
            string regon = Digits.Clean(value);
            if (regon == null)
                return false;
            if (regon.Length == 9)
                return IsValid(regon, Weights9);
            return regon.Length == 14 && IsValid(regon.Substring(0, 9), Weights9) && IsValid(regon, Weights14);
        }

        private static bool IsValid(string regon, int[] weights)
        {
            int control = weights.Select((w, i) => w * (regon[i] - '0')).Sum() % 11 % 10;
            return control == regon[weights.Length] - '0';
        }
    }

    /// <summary>
    /// Sprawdzenie numeru rachunku IBAN (ISO 13616, modulo 97); 26 cyfr bez kodu kraju to rachunek polski (PL).
    /// </summary>
    public static class Iban
    {
        public static bool IsValid(string value)
        {
            if (value == null)
                return false;

            string iban = value.ToUpperInvariant();
            if (iban.Length == 26 && iban.All(c => c >= '0' && c <= '9'))
                iban = "PL" + iban;

            if (iban.Length < 15 || iban.Length > 34 || !char.IsLetter(iban[0]) || !char.IsLetter(iban[1])
                || !iban.All(c => (c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z')))
                return false;

            int rest = 0;
            foreach (char c in iban.Substring(4) + iban.Substring(0, 4))
            {
                int digit = c <= '9' ? c - '0' : c - 'A' + 10;
                rest = (rest * (digit > 9 ? 100 : 10) + digit) % 97;
            }
            return rest == 1;
        }
    }

    internal static class Digits
    {
        /// <summary>
        /// Zwraca wartość, gdy ma same cyfry (bez myślników i spacji, jak ją zapisuje okno danych firmy); w przeciwnym razie null.
        /// </summary>
        public static string Clean(string value)
        {
            return value != null && value.All(c => c >= '0' && c <= '9') ? value : null;
        }
    }
}
