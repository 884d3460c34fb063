/*
 * Base class that raises property-change notifications and declares virtual hooks for creating
 * instances by name and setting values, which return null or do nothing unless a subclass
 * overrides them.
 */
using System.ComponentModel;
using Xamarin.Android.Net;

namespace lordaLix.RT
{
    public class VMBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The value argument is not passed on, so listeners get only the property name, as with
        /// the one-argument overload.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName, object value)
        {
            // The null-conditional call means nothing is raised when no handler is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual VMBase CreateInstance(string name)
        {
            // Callers of any CreateInstance overload must handle null when a subclass does not
            // override it.
            return null;
        }
        public virtual void SetValue(string name, object value)
        {
            
        }

        //for simple collection (just have id)
        public virtual VMBase CreateInstance(string name, int id)
        {
            return null;
        }

        public virtual VMBase CreateInstance(string parentCollectionName, string childCollectionName, int parentIndex)
        {
            return null;
        }
    }
}
