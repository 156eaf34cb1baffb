// Stand-in for the third-party data grid: a header of the field labels and one row per item of
// DataSource, rebuilt whenever the collection changes. Each row holds one CellValuePresenter per
// field, whose DataContext is the row's DataRecord.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Infragistics.Windows.DataPresenter
{
    public class XamDataGrid : ContentControl
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource", typeof(IEnumerable), typeof(XamDataGrid),
            new PropertyMetadata(null, OnDataSourceChanged));

        private readonly DockPanel _root = new DockPanel();
        private readonly StackPanel _rows = new StackPanel();

        /// <summary>
        /// The rows panel scrolls by item inside the ScrollViewer, which becomes its ScrollOwner.
        /// </summary>
        public XamDataGrid()
        {
            _root.Children.Add(new ScrollViewer { Content = _rows, CanContentScroll = true });
            Content = _root;
        }

        public IEnumerable DataSource
        {
            get { return (IEnumerable)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        /// <summary>
        /// Fields are never generated: the grid shows the fields of its first layout.
        /// </summary>
        public FieldLayoutSettings FieldLayoutSettings { get; set; }

        public List<FieldLayout> FieldLayouts { get; } = new List<FieldLayout>();

        /// <summary>
        /// The item of the row whose cell was pressed last.
        /// </summary>
        public object ActiveDataItem { get; set; }

        public IScrollInfo ScrollInfo
        {
            get { return _rows; }
        }

        public SelectedItemsCollection SelectedItems { get; } = new SelectedItemsCollection();

        private List<Field> Fields
        {
            get { return FieldLayouts.Count > 0 ? FieldLayouts[0].Fields : new List<Field>(); }
        }

        /// <summary>
        /// The field layouts are complete only once the XAML has been read, so the header and rows
        /// are built here as well as on every change of the data.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            Grid header = NewRow();
            for (int i = 0; i < Fields.Count; i++)
            {
                TextBlock label = new TextBlock { Text = Fields[i].Label, FontWeight = FontWeights.Bold, Margin = new Thickness(2) };
                Grid.SetColumn(label, i);
                header.Children.Add(label);
            }
            DockPanel.SetDock(header, Dock.Top);
            _root.Children.Insert(0, header);

            BuildRows();
        }

        private static void OnDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            XamDataGrid grid = (XamDataGrid)d;
            if (e.OldValue is INotifyCollectionChanged oldSource)
            {
                oldSource.CollectionChanged -= grid.DataSource_CollectionChanged;
            }
            if (e.NewValue is INotifyCollectionChanged newSource)
            {
                newSource.CollectionChanged += grid.DataSource_CollectionChanged;
            }
            grid.BuildRows();
        }

        private void DataSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildRows();
        }

        /// <summary>
        /// A cell takes its field's CellValuePresenterStyle, else the implicit CellValuePresenter
        /// style in scope. Its Value follows the item's property named by the field; an
        /// UnboundField has none.
        /// </summary>
        private void BuildRows()
        {
            _rows.Children.Clear();
            if (DataSource == null)
            {
                return;
            }

            foreach (object item in DataSource)
            {
                Grid row = NewRow();
                for (int i = 0; i < Fields.Count; i++)
                {
                    CellValuePresenter cell = new CellValuePresenter { DataPresenter = this, DataContext = new DataRecord(item) };
                    Style style = Fields[i].Settings?.CellValuePresenterStyle;
                    if (style != null)
                    {
                        cell.Style = style;
                    }
                    if (!(Fields[i] is UnboundField))
                    {
                        cell.SetBinding(CellValuePresenter.ValueProperty, "DataItem." + Fields[i].Name);
                    }
                    Grid.SetColumn(cell, i);
                    row.Children.Add(cell);
                }
                _rows.Children.Add(row);
            }
        }

        private Grid NewRow()
        {
            Grid row = new Grid();
            foreach (Field field in Fields)
            {
                row.ColumnDefinitions.Add(new ColumnDefinition());
            }
            return row;
        }
    }

    /// <summary>
    /// One row of the grid.
    /// </summary>
    public class DataRecord
    {
        internal DataRecord(object dataItem)
        {
            DataItem = dataItem;
        }

        public object DataItem { get; }
    }

    /// <summary>
    /// Enumerates the selected cells.
    /// </summary>
    public class SelectedItemsCollection : IEnumerable<object>
    {
        public List<CellValuePresenter> Cells { get; } = new List<CellValuePresenter>();

        public IEnumerator<object> GetEnumerator()
        {
            return ((IEnumerable<object>)Cells).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
