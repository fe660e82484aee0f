using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Ellenia.Core.Gui.Reports
{
    /// <summary>
    /// Kody raportu dla obiektów typu <typeparamref name="T"/>. Kod ma postać "prefiks_nazwa" (np. ter_akcja),
    /// a w szablonie .docx zapisuje się go w nawiasach klamrowych: {ter_akcja}.
    /// Kody tabelaryczne to DataTable o nazwie równej prefiksowi, z kolumną na każdy kod; wiersz tabeli szablonu
    /// zawierający kod "{prefiks_..." jest powielany dla każdego wiersza danych (zob. <see cref="ReportGenerator"/>).
    /// </summary>
    public abstract class Codes<T>
    {
        private readonly string _prefix;

        protected Codes(string prefix)
        {
            _prefix = prefix;
        }

        /// <summary>
        /// Zwraca kody obiektu bez prefiksu (nazwa → wartość).
        /// </summary>
        protected abstract IDictionary<string, object> GetCodes(T item);

        /// <summary>
        /// Zwraca kody zwykłe obiektu z prefiksem.
        /// </summary>
        public IDictionary<string, object> GetItemCodes(T item)
        {
            // Each key gets the prefix and an underscore: prefix "kli" and key "nazwa" give
            // "kli_nazwa", written {kli_nazwa} in a template.
            return GetCodes(item).ToDictionary(x => _prefix + "_" + x.Key, x => x.Value);
        }

        /// <summary>
        /// Zwraca kody tabelaryczne listy obiektów; <paramref name="numbered"/> dodaje kod liczby porządkowej "prefiks_lp".
        /// </summary>
        public DataTable GetTableCodes(IEnumerable<T> items, bool numbered)
        {
            var table = new DataTable(_prefix);
            foreach (var item in items)
            {
                var codes = GetItemCodes(item);
                if (numbered)
                    codes.Add(_prefix + "_lp", table.Rows.Count + 1);

                // Columns are added as new keys appear, so items may return different key sets.
                // Earlier rows read DBNull for a column they never had.
                foreach (var key in codes.Keys.Where(x => !table.Columns.Contains(x)))
                    table.Columns.Add(key, typeof(object));

                var row = table.NewRow();
                foreach (var code in codes)
                    row[code.Key] = code.Value ?? DBNull.Value;
                table.Rows.Add(row);
            }
            return table;
        }
    }
}
