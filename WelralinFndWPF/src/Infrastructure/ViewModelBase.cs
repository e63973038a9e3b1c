/*
 * Raises change notifications by property name, then walks each property's
 * DependentPropertiesAttribute lists recursively, passing along the names already raised so that
 * cycles stop. A counter backs IsBusy: GetBusyContext increments it, each context's first Dispose
 * decrements it, and IsBusy is cleared when the count reaches zero. Validate uses reflection to
 * pair every public XMetadata property with the property X.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using WelralinFndWPF.Metadata;

namespace WelralinFndWPF.Infrastructure
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged (following DependentPropertiesAttribute),
    /// keeps a busy state and validates the properties that have a XxxMetadata companion.
    /// Uses no WPF type.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        private bool _isBusy;
        /// <summary>
        /// Counts the contexts handed out and not yet disposed; only BusyContext.Dispose decrements
        /// it.
        /// </summary>
        private int _busyCount;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value) return;
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// IsBusy stays true until the last context handed out is disposed.
        /// </summary>
        public IDisposable GetBusyContext()
        {
            // The count rises before IsBusy is set, so with two open contexts the first Dispose
            // takes the count from 2 to 1 and IsBusy stays true.
            _busyCount++;
            IsBusy = true;
            return new BusyContext(this);
        }

        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            // The lambda body must be a member access such as () => Heading; any other body makes
            // this cast throw InvalidCastException.
            RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        private void RaisePropertyChanged(string propertyName)
        {
            RaisePropertyChanged(propertyName, new List<string>());
        }

        private void RaisePropertyChanged(string propertyName, List<string> calledProperties)
        {
            // The named property is raised before its dependents are looked up, so listeners see
            // it first and then each dependent.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            // The name is recorded before recursing, which stops cycles: if A lists B and B lists
            // A, raising A raises B once, and B then skips A.
            calledProperties.Add(propertyName);
            var property = GetType().GetProperty(propertyName);
            // A name with no public property on the runtime type still gets its event but has no
            // dependents to follow.
            if (property == null) return;
            property.GetCustomAttributes(false).OfType<DependentPropertiesAttribute>()
                .Where(i => i.Properties != null).SelectMany(i => i.Properties)
                .Where(i => !calledProperties.Contains(i)).ToList()
                .ForEach(i => RaisePropertyChanged(i, calledProperties));
        }

        /// <summary>
        /// Checks every public property X that has a WelralinMetadata property XMetadata against
        /// the metadata's rule. Returns false when a value fails.
        /// </summary>
        protected bool Validate(bool stopOnFirstError)
        {
            var valid = true;
            // Only properties typed WelralinMetadata or a subtype whose name is longer than
            // "Metadata" and ends in it qualify; for example, FilterValueMetadata pairs with
            // FilterValue.
            foreach (var metadataProperty in GetType().GetProperties().Where(p => typeof(WelralinMetadata).IsAssignableFrom(p.PropertyType)
                && p.Name.EndsWith("Metadata") && p.Name.Length > "Metadata".Length))
            {
                var metadata = (WelralinMetadata)metadataProperty.GetValue(this);
                var valueProperty = GetType().GetProperty(metadataProperty.Name.Substring(0, metadataProperty.Name.Length - "Metadata".Length));
                // A null metadata, or no matching value property, skips the pair instead of
                // failing it.
                if (metadata == null || valueProperty == null) continue;
                if (metadata.IsValid(valueProperty.GetValue(this))) continue;
                valid = false;
                // Without stopOnFirstError every remaining rule still runs, and the result is
                // false.
                if (stopOnFirstError) break;
            }
            return valid;
        }

        private sealed class BusyContext : IDisposable
        {
            private ViewModelBase _owner;

            public BusyContext(ViewModelBase owner)
            {
                _owner = owner;
            }

            public void Dispose()
            {
                if (_owner == null) return;
                // Only the Dispose that takes the count from 1 to 0 clears IsBusy.
                if (--_owner._busyCount <= 0)
                {
                    _owner._busyCount = 0;
                    _owner.IsBusy = false;
                }
                // Dropping the owner turns a second Dispose of the same context into a no-op, so
                // it cannot lower the count twice.
                _owner = null;
            }
        }
    }
}
