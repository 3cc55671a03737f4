using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Common
{
    /// <summary>
    /// Base for view models: raises PropertyChanged and sets IsDirty whenever a SetValue call
    /// actually changes a field.
    /// </summary>
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        bool _isDirty = false;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsDirty
        {
            get 
            { 
                return _isDirty; 
            }
            set
            {
                if (_isDirty != value)
                {
                    _isDirty = value;
                    // The expression form takes the name from the lambda, so this raises
                    // "IsDirty".
                    OnPropertyChanged(() => IsDirty);
                }
            }
        }


        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {   
            // A null or empty name raises nothing.
            if (!string.IsNullOrEmpty(propertyName))
            {
                // Get a HAndler to the event and make sure it's
                // not null (if it is null there are no listeners.
                PropertyChangedEventHandler handler = this.PropertyChanged;
                // Copying the event to a local keeps a listener detaching on another thread from
                // nulling it between check and call.
                if (handler != null)
                {
                    // fire the event. this calls any event listeners using
                    // their delegates.
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        /// <summary>
        /// A Convert body is unwrapped to its member; other body shapes raise nothing.
        /// </summary>
        protected virtual void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            var unaryExpression = property.Body as UnaryExpression;
            if (unaryExpression != null)
            {
                OnPropertyChanged(((MemberExpression)unaryExpression.Operand).Member.Name);
            }
            var memberExpression = property.Body as MemberExpression;
            if (memberExpression != null)
            {
                OnPropertyChanged(memberExpression.Member.Name);
            }
        }

        protected virtual bool SetValue<T>(ref T target, T value,
                                           params string[] changedProperties)
        {
            bool wasChanged = false;
            if (!Object.Equals(target, value))
            {
                // With a null array the field keeps its old value and false is returned.
                if (changedProperties != null)
                {
                    target = value;

                    // call OnPropertyChanged for each of the optional properties being changed
                    foreach (string property in changedProperties)
                        this.OnPropertyChanged(property);

                    wasChanged = true;
                }
            }

            if (wasChanged)
                IsDirty = true;

            return wasChanged;
        }

        /// <summary>
        /// Equal values return false and raise nothing; flagDirty false notifies without marking
        /// the model dirty.
        /// </summary>
        protected virtual bool SetValue<T>(ref T storage, T value, [CallerMemberName] string propertyName = null, bool flagDirty = true)
        {
            if (Object.Equals(storage, value))
                return false;

            storage = value;
            this.OnPropertyChanged(propertyName);

            if (flagDirty)
                IsDirty = true;

            return true;
        }
        public void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (!string.IsNullOrEmpty(propertyName))
            {
                // Get a HAndler to the event and make sure it's
                // not null (if it is null there are no listeners.
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    // fire the event. this calls any event listeners using
                    // their delegates.
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
    }
}
