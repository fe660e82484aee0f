using System;
using System.Diagnostics.Contracts;
using System.Runtime.Serialization.Formatters.Binary;

namespace Ellenia.Core.Services.Model
{
    [Serializable]
    public class Update
    {
        [NonSerialized]
        private static Update _current;

        public static Update Current
        {
            get { return _current; }
            set { _current = value; }
        }

        /// <summary>
        /// Nowa wersja programu. Jeżeli obecna jest nowsza, wtedy nowa jest traktowana jako aktualizacja.
        /// </summary>
        public Version Version { get; set; }

        /// <summary>
        /// Plik lub adres aktualizacji. Jeżeli jest adresem sieciowym, IIS musi udostępniać aktualizację.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Jeżeli nie jest wymagana, a nazwa pliku nie jest określona, wtedy propozycja aktualizacji nie jest wyświetlana.
        /// </summary>
        public bool IsRequired { get; set; }
    }

    public class UpdateRequiredException : Exception
    {
        public UpdateRequiredException(string message, string updatePath)
            : base(message)
        {
            UpdatePath = updatePath;
        }

        public string UpdatePath { get; private set; }
    }
}
