using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WelralinFndWPF.Infrastructure;

namespace WelralinFndWPF.Controls
{
    /// <summary>
    /// A TabControl whose items are WelralinTabPages: each tab shows the page's header and an
    /// instance of its view type, with the page's view model as data context.
    /// </summary>
    public class WelralinTabControl : TabControl
    {
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var tab = element as TabItem;
            var page = item as WelralinTabPage;
            if (tab == null || page == null) return;
            tab.SetBinding(HeaderedContentControl.HeaderProperty, new Binding(nameof(WelralinTabPage.Header)) { Source = page });
            tab.SetBinding(VisibilityProperty, new Binding(nameof(WelralinTabPage.Visibility)) { Source = page });
            tab.Content = page.View;
        }

        public class WelralinTabPage : ViewModelBase
        {
            private string _header;
            private Visibility _visibility;
            private FrameworkElement _view;

            public WelralinTabPage(string header, object viewModel, Type viewType) : this(header, viewModel, viewType, false)
            {
            }

            public WelralinTabPage(string header, object viewModel, Type viewType, bool isCollapsed)
            {
                _header = header;
                ViewModel = viewModel;
                ViewType = viewType;
                _visibility = isCollapsed ? Visibility.Collapsed : Visibility.Visible;
            }

            public string Header
            {
                get { return _header; }
                set
                {
                    if (_header == value) return;
                    _header = value;
                    RaisePropertyChanged(() => Header);
                }
            }

            public object ViewModel { get; }

            public Type ViewType { get; }

            public Visibility Visibility
            {
                get { return _visibility; }
                set
                {
                    if (_visibility == value) return;
                    _visibility = value;
                    RaisePropertyChanged(() => Visibility);
                }
            }

            /// <summary>The view, created on first use with the view model as its data context.</summary>
            public FrameworkElement View
            {
                get
                {
                    if (_view == null && ViewType != null)
                    {
                        _view = (FrameworkElement)Activator.CreateInstance(ViewType);
                        _view.DataContext = ViewModel;
                    }
                    return _view;
                }
            }
        }
    }
}
