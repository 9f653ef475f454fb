using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Cards.Common.ViewModels
{
    /// <summary>
    /// Property change notification, and validation errors as WPF shows them.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        /// <summary>
        /// The context the view model was created on (the UI thread's in the program), or a plain
        /// one posting to the thread pool when there is none.
        /// </summary>
        protected readonly SynchronizationContext _syncContext = SynchronizationContext.Current ?? new SynchronizationContext();

        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            RaisePropertyChanged(GetPropName(property));
        }

        /// <summary>
        /// Stores the value, raises the change, then validates the property again.
        /// </summary>
        protected void SetAndRaisePropertyChanged<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            RaisePropertyChanged(propertyName);
            ClearErrors(propertyName);
            PropertyValidation(propertyName);
        }

        protected string GetPropName<T>(Expression<Func<T>> property)
        {
            return ((MemberExpression)property.Body).Member.Name;
        }

        protected void RunAsync(Action action)
        {
            _syncContext.Post(_ => action(), null);
        }

        /// <summary>
        /// Validates one property; true when it is valid.
        /// </summary>
        protected virtual bool PropertyValidation(string propertyName)
        {
            return true;
        }

        /// <summary>
        /// Records message as the property's error when its value is null or blank.
        /// </summary>
        protected bool PropIsValid_Required(string message, string propertyName)
        {
            var value = GetType().GetProperty(propertyName).GetValue(this);
            if (!string.IsNullOrWhiteSpace(value?.ToString()))
                return true;

            _errors[propertyName] = new List<string> { message };
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            return false;
        }

        /// <summary>
        /// Clears the errors of one property, or of all with no name.
        /// </summary>
        protected void ClearErrors(string propertyName = null)
        {
            var names = propertyName == null ? _errors.Keys.ToList() : new List<string> { propertyName };
            foreach (var name in names)
            {
                if (_errors.Remove(name))
                    ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(name));
            }
        }

        public bool HasErrors
        {
            get { return _errors.Count > 0; }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            List<string> errors;
            return propertyName != null && _errors.TryGetValue(propertyName, out errors) ? errors : null;
        }
    }
}
