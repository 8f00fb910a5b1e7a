/*
 * Gives view models WPF change notification: a property setter passes its backing field to
 * SetProperty, which stores the value and raises PropertyChanged only when the value really
 * changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RenteRen.ViewModels
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            //if changing a property requires the change of another property value, it is called here
            PropertyChanged?.Invoke(
                this,
                new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Uses EqualityComparer&lt;T&gt;.Default, so setting 5 over 5 returns false and raises
        /// nothing; the field is written before the event fires, so handlers read the new value.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T newValue, [CallerMemberName] string propertyName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(field, newValue))
            {
                field = newValue;
                PropertyChanged?.Invoke(
                    this,
                    new PropertyChangedEventArgs(propertyName));

                return true;
            }

            return false;
        }
    }
}
