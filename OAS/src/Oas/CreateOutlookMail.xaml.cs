/*
 * A WPF window for composing an e-mail: the order details go to an EmailViewModel, which becomes
 * the DataContext. When the table loads, the grid's columns get their widths.
 */
using System;
using System.Windows;
using Welralin.Fnd.Base;
using WelralinFndWPF.Controls;
using Microsoft.Win32;
using System.Windows.Controls;
using Oas.Helpers;
using Oas.Model;
using Oas.Properties;
using Oas.ViewModel;

namespace Oas
{
    /// <summary>
    /// Interaction logic for CreateOutlookMail.xaml
    /// </summary>
    public partial class CreateOutlookMail : WelralinWindow
    {
       public CreateOutlookMail(string[] OrderDetails)
       {
           try
           {
             InitializeComponent();
             DataContext = new EmailViewModel(OrderDetails);            
           }
           catch (Exception ex)
           {              
              // A failure during construction is only logged and not rethrown, so the caller still
              // gets the window, possibly without a view model bound.
              WelralinDebug.Instance.WriteLine("An exception occurred when starting Create E-Mail window." + ex?.ToString(), WELRALINTraceStatus.Error);
           }
       }
       private void table_Loaded(object sender, RoutedEventArgs e)
       {
           if (dataGridEmailList.Columns.Count > 0)
           {
               // The first column fits its header, the second fits its cells, and the third takes
               // all the remaining width.
               dataGridEmailList.Columns[0].Width = DataGridLength.SizeToHeader;
               dataGridEmailList.Columns[1].Width = DataGridLength.SizeToCells;
               dataGridEmailList.Columns[2].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
           }
       }
    }
}
