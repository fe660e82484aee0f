/*
 * General helpers: a deep copy through an in-memory binary serialization round trip, the number of
 * days in a date's year, and a take-while that keeps the first failing element.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace Ellenia.Core.Services.Model
{
    public static class Extensions
    {
        public static T DeepCopy<T>(this T obj)
        {
            if (obj == null)
                return default(T);

            // Serializes into memory, rewinds to position 0 before reading back and returns the
            // deserialized graph; every object in it must be marked serializable, or
            // BinaryFormatter throws.
            using (var ms = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(ms, obj);
                ms.Position = 0;

                return (T)formatter.Deserialize(ms);
            }
        }

        public static int DaysInYear(this DateTime date)
        {
            int year = date.Year;
            // A date in 2024 gives 366, and one in 2023 gives 365.
            return DateTime.IsLeapYear(year) ? 366 : 365;
        }

        /// <summary>
        /// Zwraca elementy obiektu data, zaczynając od pierwszego aż do pierwszego elementu niespełniającego predykatu (włącznie).
        /// </summary>
        public static IEnumerable<T> MagicTakeWhile<T>(this IEnumerable<T> data, Func<T, bool> predicate)
        {
            foreach (var item in data)
            {
                // Yielding before testing keeps the first failing item: [1, 2, 5, 3] with x < 3
                // gives 1, 2, 5.
                yield return item;

                if (!predicate(item))
                    break;
            }
        }
    }
}
