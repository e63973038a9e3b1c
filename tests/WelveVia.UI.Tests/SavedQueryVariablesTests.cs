/*
 * Checks that AddVariablesViewModel enables OK only once every variable has a value, and how its
 * two commands close the dialog.
 */
using System.Collections.ObjectModel;
using WelveVia.UI.Views.Query;
using Xunit;

namespace WelveVia.UI.Tests
{
    // The dialog that asks for a saved query's &variables: OK only once every variable has a value.
    public class SavedQueryVariablesTests
    {
        [Fact]
        public void VariablesAreProvidedOnlyWhenEachHasAValueAndOkClosesWithTrue()
        {
            var customer = new QueryVariable { VarName = "CUSTOMER" };
            var site = new QueryVariable { VarName = "SITE", VarValue = "S1" };
            bool closed = false;
            var dialog = new AddVariablesViewModel(new ObservableCollection<QueryVariable> { customer, site }) { CloseAction = () => closed = true };
            // CUSTOMER has no value yet, so the variables are not all provided.
            Assert.False(dialog.IsVariablesProvided);

            customer.VarValue = "C1";
            // Setting the value on the item itself updates IsVariablesProvided, because the view
            // model reads the collection it was given.
            Assert.True(dialog.IsVariablesProvided);

            dialog.CancelCommand.Execute(null);
            Assert.True(closed);
            // Cancel calls CloseAction but leaves DialogResult null; OK then sets it to true.
            Assert.Null(dialog.DialogResult);
            dialog.OkCommand.Execute(null);
            Assert.True(dialog.DialogResult);
        }
    }
}
