/*
 * Tests two dialog view models without opening a window. The query-parameter dialog keeps its OK
 * command disabled until every parameter has a value, and a later dialog takes over earlier values
 * by parameter name. The view-file picker enables OK only while a row is selected and returns the
 * chosen file's path, or null on cancel. Each close callback is swapped for a lambda so the test
 * can see whether, and how, the dialog would close.
 */
using System.Collections.Generic;
using Welralin.GUI.WPF;
using Xunit;

namespace Welralin.GUI.WPF.Tests
{
    public class DialogViewModelTests
    {
        [Fact]
        public void Query_parameters_need_every_value_and_keep_earlier_values_by_name()
        {
            // Starts as null, so Assert.True(closed) passes only if CloseAction ran and was given
            // true.
            bool? closed = null;
            var first = new InputParametersViewModel(new[] { new InputParameter { ParameterName = "P_ORDER", ColumnName = "ORDER_NO" }, new InputParameter { ParameterName = "P_SITE", ColumnName = "SITE" } })
                { CloseAction = ok => closed = ok };
            Assert.False(first.ButtonOkCommand.CanExecute(null));
            first.ParametersList[0].ParameterValue = "1001";
            // With one of two values filled, OK must still be refused; only the second value makes
            // CanExecute true.
            Assert.False(first.ButtonOkCommand.CanExecute(null));
            first.ParametersList[1].ParameterValue = "S1";
            Assert.True(first.ButtonOkCommand.CanExecute(null));
            first.ButtonOkCommand.Execute(null);
            Assert.True(closed);

            // The new dialog gets "1001" because its parameter is also named P_ORDER. Its
            // ColumnName comes from the new input, PARENT_NO, not from the earlier dialog.
            var second = new InputParametersViewModel(new[] { new InputParameter { ParameterName = "P_ORDER", ColumnName = "PARENT_NO" } });
            var again = Assert.Single(second.ParametersList);
            Assert.Equal("1001", again.ParameterValue);
            Assert.Equal("PARENT_NO", again.ColumnName);
        }

        [Fact]
        public void View_file_picker_returns_the_chosen_file_name_or_nothing_on_cancel()
        {
            // Both entries share the display name "Report.pdf". Picking the second and getting
            // "/tmp/a2.pdf" therefore shows that the result is the selected item's FileName, not a
            // lookup by display name.
            var files = new List<ViewFileData>
            {
                new ViewFileData { FileName = "/tmp/a1.pdf", DisplayFileName = "Report.pdf", FileType = "PDF" },
                new ViewFileData { FileName = "/tmp/a2.pdf", DisplayFileName = "Report.pdf", FileType = "PDF" },
            };
            var closes = 0;
            var vm = new SelectViewFileViewModel(files) { CloseAction = () => closes++ };
            Assert.False(vm.IsOkButtonEnabled);
            vm.SelectedItem = vm.ViewFileList[1];
            Assert.True(vm.IsOkButtonEnabled);
            vm.OkCommand.Execute(null);
            Assert.Equal("/tmp/a2.pdf", vm.DialogResult);

            var cancelled = new SelectViewFileViewModel(files) { CloseAction = () => closes++ };
            cancelled.CancelCommand.Execute(null);
            Assert.Null(cancelled.DialogResult);
            // One close from OK and one from Cancel, counted by the single counter that both view
            // models share.
            Assert.Equal(2, closes);
        }

        [Fact]
        public void View_file_picker_disables_OK_again_when_the_selection_is_cleared()
        {
            var vm = new SelectViewFileViewModel(new List<ViewFileData> { new ViewFileData { FileName = "/tmp/a1.pdf", DisplayFileName = "Report.pdf", FileType = "PDF" } });
            vm.SelectedItem = vm.ViewFileList[0];
            vm.SelectedItem = null;
            // OK follows the current selection both ways: setting SelectedItem back to null turns
            // IsOkButtonEnabled off again.
            Assert.False(vm.IsOkButtonEnabled);
        }
    }
}
