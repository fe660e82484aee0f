/*
 * Builds request frames for a fiscal printer command and parses the printer's reply. GetRequest
 * writes STX, the command id, tab-separated parameters, an optional token, then '#', a four-digit
 * hex checksum over everything after STX, and ETX. SetResponse finds the last framed reply in a
 * buffer and checks it. It turns error replies into exceptions and passes a valid reply's fields
 * to the virtual OnResponse, which subclasses override to read results. The encoding, command id
 * and parameters set in the constructor serve both directions.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;

namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class PosnetFrame
    {
        /// <summary>
        /// Code page used for every text-to-byte conversion in both directions, so command ids,
        /// parameter values and the checksum digits are all encoded the same way.
        /// </summary>
        internal readonly Encoding _encoding;

        internal const byte STX = 0x02;
        internal const byte ETX = 0x03;

        private const byte HASH = 0x23;
        private const byte TAB = 0x09;

        /// <summary>
        /// Command id that a reply carries in place of the request's id when the printer rejects
        /// the frame.
        /// </summary>
        private string ERR = "ERR";

        /// <summary>
        /// Token starts null, so no token field is sent unless a subclass sets it; parameters are
        /// kept as given and filtered for validity only when the frame is built or printed.
        /// </summary>
        public PosnetFrame(string commandId, params Parameter[] parameters)
        {
            this._encoding = Encoding.GetEncoding("windows-1250");

            this.CommandId = commandId;
            this.Token = null;
            this.Parameters = parameters;
        }

        private string CommandId { get; set; }

        protected Parameter[] Parameters { get; set; }

        /// <summary>
        /// When non-empty, sent as the final field prefixed with '@'.
        /// </summary>
        protected string Token { get; set; }

        public byte[] GetRequest()
        {
            var request = new List<byte>();

            request.Add(STX);
            request.AddRange(this._encoding.GetBytes(this.CommandId));
            request.Add(TAB);

            // Parameters that report themselves invalid are left out. Each kept one is written as
            // its Id followed directly by its text value, and every field, including the last,
            // ends with a tab.
            foreach (var parameter in this.Parameters.Where(x => x.Valid))
            {
                request.AddRange(this._encoding.GetBytes(parameter.Id));
                request.AddRange(this._encoding.GetBytes(parameter.ToString()));
                request.Add(TAB);
            }

            if (!string.IsNullOrEmpty(this.Token))
            {
                request.AddRange(this._encoding.GetBytes($"@{this.Token}"));
                request.Add(TAB);
            }

            // The checksum covers every byte after STX up to and including the last tab, and is
            // sent as four uppercase hex characters. Example: for command id vatget with no valid
            // parameters and no token, it is taken over the seven bytes of vatget plus tab, and
            // the frame ends with '#', those four characters and ETX.
            var checksum = Crc16Ccitt.ComputeChecksum(request.Skip(1).ToArray());
            request.Add(HASH);
            request.AddRange(this._encoding.GetBytes(checksum.ToString("X4")));

            request.Add(ETX);
            return request.ToArray();
        }

        public bool SetResponse(IEnumerable<byte> bytes)
        {
            // Only the last STX, ETX and '#' positions are kept, so when the buffer holds several
            // frames or leftovers from an earlier one, the newest frame is the one processed.
            var lastStx = 0;
            var lastEtx = 0;
            var lastHash = 0;

            var i = 0;
            foreach (var b in bytes)
            {
                if (b == STX)
                {
                    lastStx = i;
                }
                else if (b == ETX)
                {
                    lastEtx = i;
                }
                else if (b == HASH)
                {
                    lastHash = i;
                }

                i++;
            }

            // A frame is handled only when '#' lies after STX and ETX lies after '#'. Otherwise
            // false is returned without throwing, which is what a partial buffer whose ETX has not
            // yet arrived yields.
            if (lastStx >= 0 && lastHash > lastStx && lastEtx > lastHash)
            {
                // The body is the bytes strictly between STX and '#', the same span GetRequest
                // feeds to the checksum; splitting on tab and dropping empty pieces removes the
                // trailing separator.
                var bytesToProcess = bytes.Skip(lastStx + 1).Take(lastHash - lastStx - 1).ToArray();
                var parts = this._encoding.GetString(bytesToProcess).Split('\t').Where(x => !string.IsNullOrEmpty(x));
                var commandId = parts.First();

                // An ERR reply throws with the code taken from its second field minus that field's
                // first character, before the checksum or command id is checked.
                if (commandId == this.ERR)
                {
                    var err = parts.Skip(1).First().Substring(1);
                    throw new Exception(this.GetErrorDescription(err));
                }

                // The checksum is compared as text: the computed value is formatted to four
                // uppercase hex digits and encoded, then matched byte by byte against what lies
                // between '#' and ETX, so lowercase digits in a reply would not match.
                var calculatedChecksum = this._encoding.GetBytes(Crc16Ccitt.ComputeChecksum(bytesToProcess).ToString("X4"));
                var responseChecksum = bytes.Skip(lastHash + 1).Take(lastEtx - lastHash - 1);

                if (!calculatedChecksum.SequenceEqual(responseChecksum))
                {
                    throw new Exception($"Błąd sumy kontrolnej: {string.Join(" ", calculatedChecksum.Select(x => $"{x:X2}"))}, {string.Join(" ", responseChecksum.Select(x => $"{x:X2}"))}");
                }

                // A reply must echo this frame's command id; any other id throws.
                if (commandId != this.CommandId)
                {
                    throw new Exception($"Nieprawidłowy typ odpowiedzi: {commandId}, {this.CommandId}");
                }

                var responseParameters = parts.Skip(1).Select(x => new Parameter(x)).ToArray();

                // A field whose Id is ? carries a printer error code as its value and turns the
                // whole reply into an exception.
                var errorResponse = responseParameters.FirstOrDefault(x => x.Id == "?");
                if (errorResponse != null)
                {
                    throw new Exception($"Błąd wykonania operacji: {this.GetErrorDescription(errorResponse.ToString())}");
                }

                // Only a reply that passed every check reaches OnResponse, and true is returned
                // after the subclass has consumed its fields.
                this.OnResponse(responseParameters);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Hook for subclasses to read reply fields; the base does nothing, so a frame without an
        /// override only confirms success.
        /// </summary>
        protected virtual void OnResponse(Parameter[] parameters)
        {
        }

        public override string ToString()
        {
            // Readable form for logging: tabs and delimiters are spelled out as words, the token
            // is omitted and the checksum appears as a placeholder rather than being computed.
            var body = this.Parameters != null ? string.Join("TAB", this.Parameters.Where(x => x.Valid).Select(x => $"{x.Id}{x.ToString()}")) : null;
            return $"STX{this.CommandId}TAB{body}#CRC16ETX";
        }

        public string GetErrorDescription(string error)
        {
            // Codes not listed keep this generic text; the code itself is always appended, so an
            // unknown code such as 9999 still appears in the message.
            string description = "Błąd wykonania operacji";

            switch (error)
            {
                case "1":
                    description = "Nierozpoznana komenda";
                    break;
                case "2":
                    description = "Brak wymaganego parametru";
                    break;
                case "3":
                    description = "Błąd konwersji pola";
                    break;
                case "5":
                    description = "Zła suma kontrolna";
                    break;
                case "6":
                    description = "Puste pole";
                    break;
                case "10":
                    description = "Niewłaściwa długość pola danych";
                    break;
                case "460":
                    description = "Błąd zegara w trybie fiskalnym";
                    break;
                case "461":
                    description = "Błąd zegara w trybie niefiskalnym";
                    break;
                case "703":
                    description = "Błąd stawki VAT";
                    break;
                case "713":
                    description = "Błędne parametry konfiguracji";
                    break;
                case "717":
                    description = "Za długa linia nagłówka albo stopki";
                    break;
                case "730":
                    description = "Port zajęty przez komputer";
                    break;
                case "733":
                    description = "Port zajęty";
                    break;
                case "1001":
                    description = "Wypięta pamięć fiskalna";
                    break;
                case "1002":
                    description = "Błąd zapisu";
                    break;
                case "2002":
                    description = "Brak nagłówka";
                    break;
                case "2004":
                    description = "Brak aktywnych stawek VAT";
                    break;
                case "2005":
                    description = "Brak trybu transakcji";
                    break;
                case "2006":
                    description = "Błąd pola cena";
                    break;
                case "2007":
                    description = "Błąd pola ilość";
                    break;
                case "2008":
                    description = "Błąd kwoty total";
                    break;
                case "2009":
                    description = "Błąd kwoty total wartość 0";
                    break;
                case "2023":
                    description = "Różnica większ niż godzina w trybie fiskalnym";
                    break;
                case "2026":
                    description = "Błąd zegara";
                    break;
                case "2027":
                    description = "Przekroczono maksymalną liczbę zmian stawek VAT";
                    break;
                case "2028":
                    description = "Próba zdefiniowana identycznych stawek VAT";
                    break;
                case "2029":
                    description = "Błędne wartości stawek VAT";
                    break;
                case "2030":
                    description = "Próba zdefiniowania stawek VAT wszystkich nieaktywnych";
                    break;
                case "2031":
                    description = "Błąd pola NIP";
                    break;
                case "2032":
                    description = "Błąd numeru unikatowego pamięci fiskalnej";
                    break;
                case "2033":
                    description = "Urządzenie w trybie fiskalnym";
                    break;
                case "2034":
                    description = "Urządzenie w trybie niefiskalnym";
                    break;
                case "2035":
                    description = "Niezerowe totalizery";
                    break;
                case "2036":
                    description = "Urządzenie w stanie tylko do odczytu";
                    break;
                case "2037":
                    description = "Urządzenie nie jest w stanie tylko do odczytu";
                    break;
                case "2038":
                    description = "Urządzenie w trybie transakcji";
                    break;
                case "2039":
                    description = "Zerowe totalizery";
                    break;
                case "2051":
                    description = "Brak pamięci w buforze tekstów";
                    break;
                case "2052":
                    description = "Brak pamięci w buforze transakcji";
                    break;
                case "2055":
                    description = "Błędna linia";
                    break;
                case "2056":
                    description = "Tekst pusty";
                    break;
                case "2057":
                    description = "Przekroczony rozmiar lub liczba znaków formatujących";
                    break;
                case "2058":
                    description = "Błędna liczba linii";
                    break;
                case "2060":
                    description = "Błędny stan transakcji";
                    break;
                case "2062":
                    description = "Jest wydrukowana część jakiegoś dokumentu";
                    break;
                case "2063":
                    description = "Błąd parametru";
                    break;
                case "2064":
                    description = "Brak rozpoczęcia wydruku lub transakcji";
                    break;
                case "2067":
                    description = "Błąd ustawień konfiguracyjnych wydruków/drukarki";
                    break;
                case "2070":
                    description = "Data przeglądu wcześniejsza od systemowej";
                    break;
                case "2102":
                    description = "Stawka nieaktywna";
                    break;
                case "2103":
                    description = "Nieprawidłowa stawka nieaktywna";
                    break;
                case "2106":
                    description = "Towar zablokowany";
                    break;
                case "2523":
                    description = "Błędna stawka VAT";
                    break;
                case "2704":
                    description = "Zbyt słaby akumulator";
                    break;
                case "2903":
                    description = "Pamięć podręczna kopii elektronicznej zawiera zbyt dużą ilość danych";
                    break;
            }

            return $"{description} (numer błędu: {error})";
        }
    }
}
