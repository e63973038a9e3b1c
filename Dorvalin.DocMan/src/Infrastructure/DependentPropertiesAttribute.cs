/*
 * Names other properties whose change notifications NotificationObject raises whenever the marked
 * property's change is raised.
 */
using System;

namespace Dorvalin.DocMan.Infrastructure
{
    public class DependentPropertiesAttribute : Attribute
    {
        public readonly string[] Properties;
        public DependentPropertiesAttribute(params string[] properties)
        {
            Properties = properties;
        }
    }
}
