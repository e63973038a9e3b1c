/*
 * Base for bindable objects. RaisePropertyChanged raises PropertyChanged for the given property
 * and then follows its DependentProperties chains; the Invalidate methods raise it for properties
 * picked by their InvalidateControl attributes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Dorvalin.DocMan.Infrastructure
{
    public class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private static string GetPropertyName<T>(System.Linq.Expressions.Expression<System.Func<T>> action)
        {
            // Only plain member access such as () => Name works; any other lambda body fails this
            // cast with InvalidCastException.
            var expression = (MemberExpression)action.Body;
            return expression.Member.Name;
        }

        private void RaiseProperty(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var name = GetPropertyName(property);
            RaisePropertyChanged(name);
        }

        /// <summary>
        /// calledProperties is shared down the recursion, so each name is raised once per call; for
        /// example, if A lists B and B lists A, A then B is raised and the second A is skipped.
        /// </summary>
        private void RaisePropertyChanged(string propertyName, List<string> calledProperties = null)
        {
            //acll base raise

            RaiseProperty(propertyName);

            if (calledProperties == null)
                calledProperties = new List<string>();
            calledProperties.Add(propertyName);

            // A name that is not a public property of the runtime type still gets its event, but
            // no dependents.
            var property = this.GetType().GetProperty(propertyName);
            if (property != null)
            {
                property.GetCustomAttributes(false).OfType<DependentPropertiesAttribute>()
                    .Where(i => i.Properties != null).SelectMany(i => i.Properties)
                    .Where(i => i != propertyName && !calledProperties.Contains(i)).ToList()
                    .ForEach(i => RaisePropertyChanged(i, calledProperties));
            }
        }

        protected void InvalidateAllControls()
        {
            // Picks properties with at least one InvalidateControl attribute whose
            // IgnoreInvalidateAll is false.
            this.GetType().GetProperties()
                .Where(i => i.GetCustomAttributes(false).OfType<InvalidateControlAttribute>().Any(a => !a.IgnoreInvalidateAll)).ToList()
                .ForEach(i => RaisePropertyChanged(i.Name));
        }

        protected void InvalidateControl(string alias)
        {
            this.GetType().GetProperties()
                .Where(i => i.GetCustomAttributes(false).OfType<InvalidateControlAttribute>().Any(a => a.Aliases != null && a.Aliases.Contains(alias))).ToList()
                .ForEach(i => RaisePropertyChanged(i.Name));
        }
    }
}
