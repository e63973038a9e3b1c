using System;

namespace WelralinFndWPF.Infrastructure
{
    /// <summary>
    /// Lists further properties whose change notification is raised whenever the marked property
    /// raises one (ViewModelBase.RaisePropertyChanged follows it).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DependentPropertiesAttribute : Attribute
    {
        public readonly string[] Properties;

        public DependentPropertiesAttribute(params string[] properties)
        {
            Properties = properties;
        }
    }
}
