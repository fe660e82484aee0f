namespace Ellenia.Core.Services.Model
{
    /// <summary>
    /// Klasa statyczna z funkcją pomocniczą ułatwiającą odpowiednie wyliczanie
    /// kodów hashcode dla obiektów w zależności od użytej metody wyliczającej ich skrót.
    /// </summary>
    public static class HashCodeHelper
    {
        private const int FNV_OFFSET_BASIS_32 = -2128831035;

        private const int FNV_PRIME_32 = 16777619;

        /// <summary>
        /// Przekształca podane argumenety w kod hashcode dla obiektu.
        /// </summary>
        /// <param name="ids">
        /// Lista wartości dla których liczony jest kod skrótu.
        /// Kolejność wartości w tablicy wejściowej przekłada się na wyliczaną wartość kodu skrótu.
        /// </param>
        /// <returns> Kod skrótu obliczony dla podanych w argumencie wartości. </returns>
        public static int Get(params int[] ids)
        {
            // No ids returns this start value unchanged; a null array throws in the loop.
            int hashCode = FNV_OFFSET_BASIS_32;
            foreach (var id in ids)
            {
                // Multiplying before the XOR makes order matter, so (1, 2) and (2, 1) give
                // different codes. Overflow wraps silently unless compiled as checked.
                hashCode = (hashCode * FNV_PRIME_32) ^ id;
            }
            return hashCode;
        }
    }
}
