using System;

namespace Ellenia.Core.Services.Model
{
    /// <summary>
    /// Encapsulates <see cref="T:Schedule">schedule</see> record details.
    /// </summary>
    [Serializable]
    public class Schedule
    {
        #region Fields

        /// <summary>
        /// Id has no setter, so this field is its only source. Binary serialization of this
        /// [Serializable] class stores it under this field name, so renaming it loses the value in
        /// data serialized earlier.
        /// </summary>
        private int _id;
        #endregion

        #region Properties

        /// <summary>
        /// Pobiera id wpisu.
        /// </summary>
        public int Id
        {
            get { return _id; }
        }

        /// <summary>
        /// Pobiera id firmy.
        /// </summary>
        public int IdCompany { get; set; }

        /// <summary>
        /// Pobiera lub ustala id umowy. NULL oznacza że nie istnieją żadne referencje.
        /// </summary>
        public int? IdContract { get; set; }

        /// <summary>
        /// Pobiera lub ustala date utworzenia wpisu.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Pobiera lub ustala datę akcji.
        /// </summary>
        public DateTime ActionDate { get; set; }

        /// <summary>
        /// Pobiera lub ustala opis wpisu/zadania.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Czy zadanie wpisu zostało już wykonane.
        /// </summary>
        public bool Closed { get; set; }

        /// <summary>
        /// Status wpisu/akcji.
        /// </summary>
        public int Status
        {
            get
            {
                // The status is compared against DateTime.Today, which is midnight at the start of
                // the local day. It is recomputed on every read, so the same entry moves from
                // Future to Now to OverDue as days pass. Yesterday at 23:59 counts as OverDue.
                if (ActionDate < DateTime.Today)
                {
                    return (int)ScheduleStatus.OverDue;
                }
                // Any time today, from 00:00 through 23:59, is Now. From tomorrow at 00:00 onward
                // it is Future.
                return (ActionDate >= DateTime.Today.AddDays(1)) ? (int)ScheduleStatus.Future : (int)ScheduleStatus.Now;
            }
        }

        public int? ActionId { get; set; }

        public string Filter { get; set; }

        #endregion
    }

    /// <summary>
    /// Lista widoków harmonogramu
    /// </summary>
    [Serializable]
    public class ScheduleView
    {
        #region Fields

        /// <summary>
        /// The properties are read-only over these fields. Under [Serializable], these field names
        /// are what binary serialization stores, so renaming one breaks earlier serialized data.
        /// </summary>
        private int _id;
        private int _idCompany;
        private int? _idContract;
        private Number _contractNo;
        private DateTime _date;
        private DateTime _actionDate;
        private string _description;
        private bool _closed;
        private int? _actionId;
        private string _filter;
        private string _refersTo;

        #endregion

        #region Properties

        /// <summary>
        /// Pobiera id wpisu.
        /// </summary>
        public int Id { get { return _id; } }

        /// <summary>
        /// Pobiera id firmy.
        /// </summary>
        public int IdCompany { get { return _idCompany; } }

        /// <summary>
        /// Pobiera id umowy. <c>Null</c> oznacza że umowa nie istnieje.
        /// </summary>
        public int? IdContract { get { return _idContract; } }

        /// <summary>
        /// Pobiera numer umowy.
        /// </summary>
        public Number ContractNo { get { return _contractNo; } }

        /// <summary>
        /// Pobiera datę utworzenia wpisu.
        /// </summary>
        public DateTime Date { get { return _date; } }

        /// <summary>
        /// Pobiera datę akcji harmonogramu.
        /// </summary>
        public DateTime ActionDate { get { return _actionDate; } }

        /// <summary>
        /// Pobiera opis wpisu/zadania.
        /// </summary>
        public string Description { get { return _description; } }

        /// <summary>
        /// Czy zadanie wpisu zostało już wykonane.
        /// </summary>
        public bool Closed { get { return _closed; } }

        /// <summary>
        /// Akcja powiązana z harmonogramem.
        /// </summary>
        public int? ActionId { get { return _actionId; } }

        /// <summary>
        /// Filtr do wyszukiwania danych źródłowych.
        /// </summary>
        public string Filter { get { return _filter; } }

        /// <summary>
        /// Status wpisu/akcji.
        /// </summary>
        public int Status
        {
            get
            {
                // These are the same day boundaries as Schedule.Status. Change both together, or
                // the two types will report different statuses for the same date.
                if (ActionDate < DateTime.Today)
                {
                    return (int)ScheduleStatus.OverDue;
                }
                else if (ActionDate >= DateTime.Today.AddDays(1))
                {
                    return (int)ScheduleStatus.Future;
                }
                else
                {
                    return (int)ScheduleStatus.Now;
                }
            }
        }

        /// <summary>
        /// Obiekt którego harmonogram dotyczy.
        /// </summary>
        public string RefersTo
        { 
            get
            {
                return _refersTo;
            }
        }

        /// <summary>
        /// Informacje o harmonogramie do wyświetlania użytkownikowi.
        /// </summary>
        public string RefersToInfo
        {
            get
            {
                // A contract link takes precedence over RefersTo. ContractNo is expected to be set
                // whenever IdContract has a value, because ToString is called on it.
                if (IdContract.HasValue)
                {
                    return string.Format("Umowa: {0}", ContractNo.ToString());
                }
                return RefersTo;
            }
        }

        #endregion
    }
}
