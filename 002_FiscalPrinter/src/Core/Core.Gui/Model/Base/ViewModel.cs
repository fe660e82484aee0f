using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Ellenia.Core.Gui.Model.Base
{
    /// <summary>
    /// Bazowa klasa modeli widoków: powiadamia widok o zmianie właściwości.
    /// </summary>
    public abstract class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Ustawia pole właściwości i zgłasza jej zmianę, gdy wartość jest inna.
        /// </summary>
        protected void SetProperty<T>(ref T field, T value, Expression<Func<T>> property)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;

            field = value;
            OnPropertyChanged(property);
        }

        /// <summary>
        /// Zgłasza zmianę właściwości wskazanej wyrażeniem.
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(GetPropertyName(property)));
        }

        protected static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            return ((MemberExpression)property.Body).Member.Name;
        }
    }
}
