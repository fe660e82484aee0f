using System.Collections.Generic;
using Ellenia.Core.Services.Model.Criteria;

namespace Ellenia.Core.Gui.Collections
{
    /// <summary>
    /// Lista wczytująca dane stronami, z sortowaniem i filtrowaniem po stronie bazy danych.
    /// </summary>
    public interface IVirtualizingCollection<T> : IList<T>
    {
        /// <summary>
        /// Sortuje dane i wczytuje je od nowa.
        /// </summary>
        void OrderBy(Order order);

        /// <summary>
        /// Filtruje dane i wczytuje je od nowa.
        /// </summary>
        void Where(IList<ICriterion> criterions);
    }
}
