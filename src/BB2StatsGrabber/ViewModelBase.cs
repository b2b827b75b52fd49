/*
 * Base class for view models that raises PropertyChanged with a name taken from a lambda.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace BB2StatsGrabber
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged<T>(Expression<Func<T>> property)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                // Only a member-access body such as () => Status works; any other body throws
                // InvalidCastException.
                handler(this, new PropertyChangedEventArgs(((MemberExpression)property.Body).Member.Name));
            }
        }
    }
}
