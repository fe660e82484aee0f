using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellenia.Core.Services.Model
{
    /// <summary>
    /// Reprezentacja wpisu w ustawieniach firmy.
    /// </summary>
    [Serializable]
    public class Setting
    {
        #region Fields
        private int _id;
        #endregion

        #region Constructors

        /// <summary>
        /// Tworzy pusty obiekt ustawienia.
        /// </summary>
        public Setting()
        {
            _id = 0;
        }

        /// <summary>
        /// Tworzy ustawienie firmy.
        /// </summary>
        /// <param name="id"> Klucz ustawienia. </param>
        /// <param name="value"> Wartość ustawienia. </param>
        public Setting(int id, string value)
        {
            // Id is read-only, so only this constructor gives a setting its key.
            _id = id;
            Value = value;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Pobiera klucz ustawienia.
        /// </summary>
        public int Id 
        {
            get { return _id; }
        }
        
        /// <summary>
        /// Pobiera lub ustala id firmy do której należy wpis.
        /// </summary>
        public int IdCompany { get; set; }

        /// <summary>
        /// Pobiera lub ustala rodzaj ustawienia zgodnie z <see cref="T:SettingKind" />.
        /// </summary>
        public string Kind { get; set; }

        /// <summary>
        /// Pobiera lub ustala typ ustawienia zgodnie z <see cref="T:SettingType" />. Jeżeli ustawienie
        /// ma być traktowane jako checkbox to typem musi być  <see cref="T:SettingType.TYPE_BOOLEAN">Boolean</see>.
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// Pobiera czy wpis można edytować zgodnie z <see cref="T:CanEdit" />.
        /// </summary>
        /// <value><c>true</c> to tak; <c>false</c> -nie.</value>
        public bool CanEdit { get; set; }

        /// <summary>
        /// Pobiera lub ustala nazwę ustawienia.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Pobiera lub ustala opis ustawienia.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Pobiera parametry ustawienia dla <see cref="T:SettingType.TYPE_NUMERIC">Numerycznego</see>
        /// i <see cref="T:SettingType.TYPE_LIST">Listy</see>.
        /// 
        /// Dla numerycznego, numer *.** oznacza ilość miejsc po przecinku.
        /// Dla listy, elementy oddzielone są średnikiem ';', klucz elementu odpowiada indeksowi 0-based.
        /// </summary>
        public string Parameters { get; set; }

        /// <summary>
        /// Pobiera lub ustala wartość ustawienia.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Pobiera lub ustala jednostkę ustawienia.
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// Pobiera lub ustala czy widoczne na ekranie.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Pobiera lub ustawia kolejność ustawienia (wzgledem innych).
        /// </summary>
        public int SortBy { get; set; }

        /// <summary>
        /// Pobiera lub ustawia flagę będącą jedynie kopią ustawienia globalnego.
        /// </summary>
        public bool GlobalOnly { get; set; }

        /// <summary>
        /// Pobiera lub ustala wartość <see cref="Value">ustawienia</see> jako 32 bitową liczbę
        /// całkowitą ze znakiem.
        /// </summary>
        public int IntValue
        {
            get
            {
                int iVal = 0;
                // A missing or non-numeric Value reads as 0.
                Int32.TryParse(Value, out iVal);
                return iVal;
            }
            set { Value = value.ToString(); }
        }

        /// <summary>
        /// Pobiera lub ustala wartość <see cref="Value">ustawienia</see> jako 128 bitową liczbę
        /// zmiennoprzecinkową.
        /// </summary>
        public decimal DecimalValue
        {
            get
            {
                decimal dVal = default(decimal);
                // Parsing and the setter both use the current culture, so the text round-trips
                // only under the same culture.
                decimal.TryParse(Value, out dVal);
                return dVal;
            }
            set { Value = value.ToString(); }
        }

        /// <summary>
        /// Pobiera ilość wymaganych miejsc po przecinku dla ustawienia.
        /// </summary>
        public int DecimalPlaces
        {
            get
            {
                int iPlaces = 0;
                Int32.TryParse(Parameters, out iPlaces);
                return iPlaces;
            }
        }

        /// <summary>
        /// Pobiera lub ustala wartość <see cref="Value">ustawienia</see> jako zmienną logiczną.
        /// </summary>
        public bool BoolValue
        {
            get
            {
                // Only the exact text "0" is false; null, empty or any other text reads as true.
                return (Value != "0");
            }
            set { Value = (value) ? "1" : "0"; }
        }

        /// <summary>
        /// Pobiera maksymalną ilość znaków możliwą do wpisania w ustawienie.
        /// </summary>
        public int MaxLength
        {
            get
            {
                int maxLength;
                // Falls back to 50 characters when Parameters is not an integer.
                return int.TryParse(Parameters, out maxLength) ? maxLength : 50;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Tworzy słownik wszystkich elementów dla ustawienia
        /// typu lista <see cref="T:SettingType.TYPE_LIST"/>
        /// </summary>
        public IDictionary<int, string> Items
        {
            get
            {
                // Returns null when there are no parameters.
                if (!string.IsNullOrEmpty(Parameters))
                {
                    // Keys are 0-based positions, and empty entries keep their slot: "a;;b" gives
                    // 0 a, 1 empty, 2 b.
                    return Parameters.Split(';')
                              .Select((v, i) => new { Index = i, Value = v })
                              .ToDictionary(x => x.Index, y => y.Value);
                }
                return null;
            }
        }

        /// <summary>
        /// Zwraca string reprezentujący ustawienie.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var value = string.Empty;

            if (Type == (int)SettingType.List && !string.IsNullOrEmpty(Parameters))
            {
                // Value must be an index present in Items; an out-of-range index throws
                // KeyNotFoundException.
                return Items[IntValue];
            }
            if (Type == (int)SettingType.Number && DecimalValue < 0)
            {
                // Negative numeric values are markers rather than amounts: -1 shows one code and
                // any other negative shows the other. No unit is appended.
                return DecimalValue == -1 ? "zw" : "nd";
            }
            value = Value;

            if (!string.IsNullOrEmpty(Unit))
            {
                value = value + " " + Unit;
            }
            return value;
        }

        public override bool Equals(object obj)
        {
            Setting item = obj as Setting;
            // Equality is by company and key only; all other fields are ignored.
            return item != null && item.IdCompany == IdCompany && item.Id == Id;
        }

        public override int GetHashCode()
        {
            // Hashes the same pair as Equals. IdCompany is settable, so changing it on an item
            // already in a hashed collection strands the entry.
            return HashCodeHelper.Get(Id, IdCompany);
        }

        #endregion
    }
}
