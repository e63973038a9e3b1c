/*
 * Holds an object that other objects can be connected to. The name, description and view name are
 * stored in the inherited base fields. The class adds key names, Mru view and column filters, Mru
 * ids parsed from a ';'-separated string, the ids of the selected row and a cached connection
 * state. Changes to Columns and State are reported through PropertyChanged, by two different
 * paths. OnPropertyChanged raises only the given name. RaisePropertyChanged raises the name and
 * then walks DependentPropertiesAttribute declarations to re-raise the linked properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using WelralinFndWPF.Infrastructure;
using WelveVia.Library.ConnectedObjectsServices.Entites;
using Welralin.Fnd.Base;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using WelralinSys.Enums;

namespace WelveVia.Library.Entities
{
    public class ConnectedObject : WelralinConnectionObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Passes three empty strings to the main constructor, so a default instance also gets an
        /// empty Columns collection.
        /// </summary>
        public ConnectedObject() : this(string.Empty, string.Empty, string.Empty) {  }

        ObservableCollection<ConnectedObjectColumn> _columns;
        public string[] KeyNames { get; set; }
        public string MruViewName { get; set; }
        /// <summary>
        /// For FND objects that have FND objects connection
        /// </summary>
        public string BaseViewName { get; set; }
        /// <summary>
        /// Used when opening a object with connection. 
        /// </summary>
        /// <value>
        /// Columns to filter based on object with connection. E.g. When opening EmployeePayment based on a Employee there will be one column named IDENTITY
        /// </value>
        public List<ConnectedObjectColumn> MruColumns { get; set; }

        /// <summary>
        /// Has no setter, so the list instance never changes; SetMostRecentlyUsed clears it and
        /// refills it in place.
        /// </summary>
        public List<RecentlyUsedProfileValue> MruUsedIds { get; } = new List<RecentlyUsedProfileValue>();

        public string SelectedRowObjId { get; set; }
        public string SelectedRowObjKey { get; set; }
        public ObservableCollection<ConnectedObjectColumn> Columns
        {
            get { return _columns; }
            set
            {
                // This is a reference comparison: assigning the same collection instance again
                // raises no event.
                if (_columns != value)
                {
                    _columns = value;
                    OnPropertyChanged("Columns");
                }
            }
        }

        ObjectConnectionState _state;

        /// <summary>
        /// Store the state of the current object that we have in objectexplorer for not having to make more round trips to server
        /// </summary>
        /// <value>
        /// Value could be no object loaded , saved ,have been modified with add,modify and delete
        /// </value>
        public ObjectConnectionState State
        {
            get
            {
                return _state;
            }

            set
            {
                _state = value;
                // Goes through the expression-based path, so any properties listed as dependents
                // of State are notified after State.
                RaisePropertyChanged(() => State);
            }
        }

        /// <summary>
        /// Casts the lambda body to MemberExpression, so only a plain member access such as ()
        /// =&gt; State works; a method call or a constant in the lambda throws
        /// InvalidCastException.
        /// </summary>
        static string GetPropertyName<T>(Expression<Func<T>> action)
        {
            var expression = (MemberExpression)action.Body;
            return expression.Member.Name;
        }
        
        void RaiseProperty(string propertyName)
        {
            // Copies the delegate to a local first, so the null check and the call use the same
            // handler list.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            string name = GetPropertyName(property);
            RaisePropertyChanged(name, null);
        }

        /// <summary>
        /// calledProperties is shared across the recursion and stops cycles. Example: A lists B and
        /// B lists A. Raising A records [A] and raises B, which records [A, B]. B's attribute then
        /// names A, which is already recorded, so the walk stops. The events come in the order A,
        /// B.
        /// </summary>
        void RaisePropertyChanged(string propertyName, List<string> calledProperties = null)
        {
            RaiseProperty(propertyName);
            if (calledProperties == null)
                calledProperties = new List<string>();
            calledProperties.Add(propertyName);
            // If no public property on the runtime type has this name, t is null and only the
            // event for the name itself is raised.
            PropertyInfo t = this.GetType().GetProperty(propertyName);

            // Skips a property listing itself and any name already raised in this chain, then
            // recurses for each remaining dependent.
            if (t != null)
                t.GetCustomAttributes(false).OfType<DependentPropertiesAttribute>()
                .Where(i => i.Properties != null).SelectMany(i => i.Properties)
                .Where(i => i != propertyName && !calledProperties.Contains(i))
                .ToList()
                .ForEach(i => RaisePropertyChanged(i, calledProperties));
        }

        public ConnectedObject(string name, string description, string viewname)
        {
            base.ObjectNameValue = name;
            base.ObjectNameDescription = description;
            base.ViewName = viewname;
            // Assigned through the property setter, which raises PropertyChanged for Columns. No
            // one can be subscribed yet during construction.
            Columns = new ObservableCollection<ConnectedObjectColumn>();
        }
        public ConnectedObject(string name, string description, string viewname, string baseViewName)
        {
            base.ObjectNameValue = name;
            base.ObjectNameDescription = description;
            base.ViewName = viewname;
            BaseViewName = baseViewName;
            Columns = new ObservableCollection<ConnectedObjectColumn>();
        }
        
        /// <summary>
        /// Replaces all entries. Splitting drops empty pieces, so "A;;B;" gives two entries, A and
        /// B. mruValue must not be null, since Split is called on it directly.
        /// </summary>
        public void SetMostRecentlyUsed(string mruValue)
        {
            MruUsedIds.Clear();
            foreach (var item in mruValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList())
            {
                MruUsedIds.Add(new RecentlyUsedProfileValue(item));
            }

        }
                
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises only the named property and does not follow DependentPropertiesAttribute links.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// If ViewName is set and there is no description, returns the view name alone. If both are
        /// set, returns "description : view", e.g. "Orders : ORDER_VIEW". If ViewName is empty,
        /// falls back to the base ToString.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(ViewName) && string.IsNullOrEmpty(ObjectNameDescription))
                return $"{ViewName}";
            if (!string.IsNullOrEmpty(ViewName) && !string.IsNullOrEmpty(ObjectNameDescription))
                return $"{ObjectNameDescription} : {ViewName}";
            
            return base.ToString();
        }
    }


}
