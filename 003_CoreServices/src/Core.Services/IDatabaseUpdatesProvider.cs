using System;
using System.Collections.Generic;

namespace Ellenia.Core.Services
{
    /// <summary>
    /// Dostawca skryptów bazy danych programu.
    /// </summary>
    public interface IDatabaseUpdatesProvider
    {
        /// <summary>
        /// Zwraca wersję ostatniego skryptu bazy danych.
        /// </summary>
        string GetLastVersion();

        /// <summary>
        /// Zwraca skrypty SQL bazy danych uporządkowane według wersji.
        /// </summary>
        SortedList<Version, string> GetScripts();
    }
}
