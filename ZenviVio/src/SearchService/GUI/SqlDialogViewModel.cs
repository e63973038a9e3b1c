/*
 * Backs a dialog that runs one SQL query, shows its rows in a paged, asynchronously loaded list,
 * and hands the chosen value back through OnResult. InitializeCommand must run first: it builds
 * the data provider and virtual collection, mirrors the collection's Status and IsLoading into
 * RowsCountStatus and IsBusy, loads the first page and then fills the column list. SelectCommand
 * reads SelectedObject or SelectedDataRows, depending on SelectionMode, and assigns Result.
 * Sorting and CanLoadDataForDataTable both work through the collection's CanLoad flag to hold back
 * page loading.
 */
#region

using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Infrastructure;
using JaltaRix.Helpers.Functional;
using ZenviVio.SearchService.DataProviders;
using WelveVia.Library.DataVirtualization;
using ZenviVio.Properties;

#endregion

namespace ZenviVio.SearchService.GUI
{
  class SqlDialogViewModel : ViewModelBase
  {
    ObservableCollection<WelralinDataColumn> _recordsCollectionColumnsListView;

    AsyncVirtualObservableCollection<DataRowView> _recordsCollectionListView;

    readonly string _sqlQuery;

    string _resultColumn;

    public Action<string> OnResult;

    string _result;
    string _rowNum;

    SelectionMode _selectionMode;

    DataRowView _selectedObject;

    IList _selectedDataRows;

    ICommand _sortDataTableCommand;

    public SqlDialogViewModel(string query, string resultColumn, SelectionMode selectionMode)
    {
      _sqlQuery = query;
      _resultColumn = resultColumn;
      SelectionMode = selectionMode;
    }

    public string Result
    {
      get { return _result; }
      // Calls OnResult on every assignment, even when the value is unchanged, and raises no
      // PropertyChanged.
      set
      {
        _result = value;
        OnResult?.Invoke(_result);
      }
    }

    public AsyncVirtualObservableCollection<DataRowView> RecordsCollectionListView
    {
      get { return _recordsCollectionListView; }
      set
      {
        if (_recordsCollectionListView != value)
        {
          _recordsCollectionListView = value;
          RaisePropertyChanged(() => RecordsCollectionListView);
        }
      }
    }

    public string RowsCountStatus
    {
      get { return _rowNum; }
      set
      {
        if (_rowNum != value)
        {
          _rowNum = value;
          RaisePropertyChanged(() => RowsCountStatus);
        }
      }
    }

    public SelectionMode SelectionMode
    {
      get { return _selectionMode; }
      set
      {
        if (_selectionMode != value)
        {
          _selectionMode = value;
          RaisePropertyChanged(() => SelectionMode);
        }
      }
    }

    public DataRowView SelectedObject
    {
      get
      {
        return _selectedObject;
      }
      set
      {
        _selectedObject = value;
        RaisePropertyChanged(() => SelectedObject);
      }
    }

    public IList SelectedDataRows
    {
      get
      {
        return _selectedDataRows;
      }
      set
      {
        _selectedDataRows = value;
        RaisePropertyChanged(() => SelectedDataRows);
      }
    }

    public ICommand InitializeCommand
    {
      get { return new RelayCommand(InitializeRecordsCollectionListView); }
    }

    public ICommand SelectCommand
    {
      get
      {
        // CanExecute is false until a row is selected, so the command stays disabled while nothing
        // is selected.
        return new RelayCommand(
          OnSelectCommand,
          () => SelectedObject != null);
      }
    }

    void OnSelectCommand()
    {
      // The column must be non-empty and appear as an ordinal substring of the query text; for
      // example, resultColumn "ID" passes for "SELECT ID, NAME FROM T". Otherwise the user is told
      // and Result becomes empty, so OnResult still fires with "".
      if (!string.IsNullOrEmpty(_resultColumn) && _sqlQuery.Contains(_resultColumn))
      {
        // If the selection for the current mode is null, or the mode is neither Single nor
        // Multiple, Result is not set and OnResult is not called.
        switch (SelectionMode)
        {
          case SelectionMode.Single when SelectedObject != null:
            Result = SelectedObject.Row[_resultColumn].ToString();
            break;
          case SelectionMode.Multiple when SelectedDataRows != null:
            // The result-column value of each selected row is joined with ';', so rows holding 3
            // and 7 give "3;7".
            Result = SelectedDataRows.Cast<DataRowView>().Select(r => r.Row[_resultColumn]).StringJoin(";");
            break;
        }
      }
      else
      {
        WelralinDialog.ShowMessage(Resources.msgColumnNotSpecified);
        Result = string.Empty;
      }
    }

    #region Collections

    public ObservableCollection<WelralinDataColumn> RecordsCollectionColumnsListView
    {
      get { return _recordsCollectionColumnsListView; }
      set
      {
        if (_recordsCollectionColumnsListView != value)
        {
          _recordsCollectionColumnsListView = value;
          RaisePropertyChanged(() => RecordsCollectionColumnsListView);
        }
      }
    }

    public bool CanLoadDataForDataTable
    {
      // Write-only: true stops the collection from loading pages and false allows it. The value is
      // ignored until InitializeCommand has created the collection.
      set
      {
        if (RecordsCollectionListView != null)
        {
          RecordsCollectionListView.CanLoad = ! value;
        }
      }
    }

    #endregion

    public ICommand SortDataTableCommand
    {
      get
      {
        // Created once and cached, unlike the other commands; its parameter is the name to sort
        // by.
        return _sortDataTableCommand ??
               (_sortDataTableCommand = new RelayCommand<string>(OnSortDataTableCommand));
      }
    }

    #region Implementation

    async void InitializeRecordsCollectionListView()
    {
      if (string.IsNullOrEmpty(_sqlQuery))
      {
        throw new ArgumentNullException("SqlQuery");
      }

      using (this.GetBusyContext())
      {
        SqlResultsDataProvider dataProvider =
          new SqlResultsDataProvider(_sqlQuery);

        RecordsCollectionListView = new AsyncVirtualObservableCollection<DataRowView>(dataProvider);
        // The handler keeps the row-count text and the busy flag in step with the collection while
        // pages load.
        RecordsCollectionListView.PropertyChanged += (o, args) =>
        {
          if (args.PropertyName == nameof(RecordsCollectionListView.Status))
          {
            RowsCountStatus = RecordsCollectionListView.Status;
          }

          if (args.PropertyName == nameof(RecordsCollectionListView.IsLoading))
          {
            IsBusy = RecordsCollectionListView.IsLoading;
          }
        };

        // Columns are read only after the first page is awaited; if the provider reports none, the
        // column collection is left as it was.
        await RecordsCollectionListView.LoadFirstPage();

        if (dataProvider.Columns.Count > 0)
        {
          RecordsCollectionColumnsListView = new ObservableCollection<WelralinDataColumn>();

          foreach (string column in dataProvider.Columns)
          {
            RecordsCollectionColumnsListView.Add(new WelralinDataColumn(column, column));
          }
        }
      }
    }

    async void OnSortDataTableCommand(string byProp)
    {
      try
      {
        // Page loading is paused for the sort and turned back on after it completes; any exception
        // is shown in a message titled "Failed".
        RecordsCollectionListView.CanLoad = false;

        await RecordsCollectionListView.SortAsync(byProp);

        RecordsCollectionListView.CanLoad = true;
      }
      catch (Exception exc)
      {
        WelralinDialog.ShowMessage(exc.Message, "Failed");
      }
    }

    #endregion
  }
}
