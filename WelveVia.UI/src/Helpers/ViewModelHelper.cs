/*
 * Registers implicit DataTemplates that tell WPF which view to show for a view model type,
 * building each template at run time from a XAML string. The template is keyed by its DataType and
 * placed in the given resource dictionary or the application's. It is skipped when that key is
 * already present, so the first mapping for a view model type wins.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using WelralinFndWPF.Infrastructure;

namespace WelveVia.UI.Helpers
{
    // ReSharper disable once InconsistentNaming
    public static class ViewModelHelper
    {
        public static void MapViewModelToView(Type viewModelType, Type viewType, ResourceDictionary targetResourceDictionary = null)
        {
            var template = CreateTemplate(viewModelType, viewType);

            if (template.DataTemplateKey == null)
                return;

            var resources = targetResourceDictionary ?? Application.Current.Resources;

            if (!resources.Contains(template.DataTemplateKey))
                resources.Add(template.DataTemplateKey, template);
          
        }

        public static void MapToView(this ViewModelBase viewModel, Type viewType)
        {
            // Uses the runtime type, so a derived view model gets a template of its own rather
            // than reusing its base type's.
            MapViewModelToView(viewModel.GetType(), viewType);
        }

        static DataTemplate CreateTemplate(Type viewModelType, Type viewType)
        {
            // The doubled braces are string.Format escapes. Example: OrdersViewModel and
            // OrdersView give <DataTemplate DataType="{x:Type vm:OrdersViewModel}"><v:OrdersView
            // /></DataTemplate>.
            var fmt = "<DataTemplate DataType=\"{{x:Type vm:{0}}}\">" +
              "<v:{1} />" +
              "</DataTemplate>";

            var xaml = string.Format(fmt, viewModelType.Name, viewType.Name);

            var context = new ParserContext
            {
                XamlTypeMapper = new XamlTypeMapper(new string[0])
            };

            // Maps each prefix to the CLR namespace and assembly of its type; the XmlnsDictionary
            // entries below bind the same prefixes, so vm: and v: resolve through these mappings.
            context.XamlTypeMapper.AddMappingProcessingInstruction("vm", viewModelType.Namespace, viewModelType.Assembly.FullName);
            context.XamlTypeMapper.AddMappingProcessingInstruction("v", viewType.Namespace, viewType.Assembly.FullName);

            // The default namespace is the WPF presentation schema so that DataTemplate resolves,
            // and x is needed for x:Type.
            context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            context.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
            context.XmlnsDictionary.Add("vm", "vm");
            context.XmlnsDictionary.Add("v", "v");

            return (DataTemplate)XamlReader.Parse(xaml, context);
        }


    }
}
