/*
 * Postal address with administrative divisions, formatted several ways for display. The Number
 * field is split on a slash or backslash into house and apartment parts, and copies either carry
 * or drop the read-only Id.
 */
using System;
using System.Xml.Serialization;

namespace Ellenia.Core.Services.Model.Customers
{
    [Serializable]
    public class Address
    {
        /// <summary>
        /// Only Duplicate sets this; the copy constructor and Copy leave it at its default, so such
        /// copies read as having Id 0.
        /// </summary>
        private int _id;                

        public Address()
        {
        }
        
        public Address(Address source)
        {
            City = source.City;
            Street = source.Street;
            Number = source.Number;
            PostCode = source.PostCode;
            PostOffice = source.PostOffice;
            County = source.County;
            Commune = source.Commune;
            Voivodoship = source.Voivodoship;
        }

        [XmlIgnore]
        public int Id         
        {
            get { return _id; }
        }
        
        public string City { get; set; }

        public string Street { get; set; }

        public string Number { get; set; }

        public string PostCode { get; set; }              
        
        public override string ToString()
        {
            // Format is City, Street Number; null parts become empty, so an address with only City
            // "X" gives "X,  " with trailing spaces.
            return $"{City}, {Street} {Number}";
        }

        public string FullAddress => ToString();
        
        public string AddressWithPostCode
        {
            get { return $"{Street} {Number}, {PostCode} {City}"; }
        }

        public string AddressWithPostCode2Lines
        {
            get { return $"{Street} {Number}{Environment.NewLine}{PostCode} {City}"; }
        }
        
        /// <summary>
        /// Województwo
        /// </summary>
        public string Voivodoship { get; set; }
        
        /// <summary>
        /// Powiat
        /// </summary>
        public string County { get; set; }

        /// <summary>
        /// Gmina
        /// </summary>
        public string Commune { get; set; }
        
        /// <summary>
        /// Poczta
        /// </summary>
        public string PostOffice { get; set; }

        public string HouseNo
        {
            get
            {
                if (!string.IsNullOrEmpty(Number))
                {
                    // Backslash and slash both count as separators: "12/4" gives 12, and a number
                    // without one is returned whole. A separator at index 0 does not count, so
                    // "/4" comes back unchanged.
                    var idx = Number.IndexOfAny(new[] { '\\', '/' });
                    if (idx > 0)
                        return Number.Substring(0, idx);
                }
                return Number;
            }
        }

        public string ApartmentNo
        {
            get
            {
                if (!string.IsNullOrEmpty(Number))
                {
                    var idx = Number.IndexOfAny(new[] { '\\', '/' });
                    // Mirrors HouseNo: "12/4" gives 4, no separator or one at index 0 gives null,
                    // and a null or empty Number is returned as it is.
                    if (idx <= 0)
                        return null;
                    return Number.Substring(idx + 1);
                }
                return Number;
            }
        }

        public Address Duplicate()
        {
            // Unlike the copy constructor, the object initializer also carries the private Id
            // across.
            return new Address(this)
            {
                _id = Id,
            };
        }

        public void Copy(Address source)
        {
            // Overwrites the same eight fields as the copy constructor but keeps this object's Id.
            City = source.City;
            Street = source.Street;
            Number = source.Number;
            PostCode = source.PostCode;
            PostOffice = source.PostOffice;
            County = source.County;
            Commune = source.Commune;
            Voivodoship = source.Voivodoship;
        }

        public bool IsEmpty()
        {
            // Trimming underscores means a PostCode made only of underscores still counts as
            // empty; any other field with text makes the address non-empty.
            return string.IsNullOrEmpty(City) &&
                string.IsNullOrEmpty(Street) &&
                string.IsNullOrEmpty(Number) &&
                string.IsNullOrEmpty(PostCode?.Trim('_')) &&
                string.IsNullOrEmpty(PostOffice) &&
                string.IsNullOrEmpty(County) &&
                string.IsNullOrEmpty(Commune) &&
                string.IsNullOrEmpty(Voivodoship);
        }
    }
}
