// Stand-in for the third-party grid cell: shows its value unless a style gives it a template.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Infragistics.Windows.DataPresenter
{
    public class CellValuePresenter : ContentControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(CellValuePresenter),
            new PropertyMetadata(null, (d, e) => ((CellValuePresenter)d).Content = e.NewValue));

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public XamDataGrid DataPresenter { get; internal set; }

        /// <summary>
        /// Cells are never edited in place.
        /// </summary>
        public bool IsInEditMode
        {
            get { return false; }
        }

        /// <summary>
        /// Activating a cell makes its row's item the grid's ActiveDataItem.
        /// </summary>
        public bool IsActive
        {
            get { return DataPresenter.ActiveDataItem == DataItem; }
            set
            {
                if (value)
                {
                    DataPresenter.ActiveDataItem = DataItem;
                }
            }
        }

        public bool IsSelected
        {
            get { return DataPresenter.SelectedItems.Cells.Contains(this); }
            set
            {
                DataPresenter.SelectedItems.Cells.Remove(this);
                if (value)
                {
                    DataPresenter.SelectedItems.Cells.Add(this);
                }
            }
        }

        private object DataItem
        {
            get { return ((DataRecord)DataContext).DataItem; }
        }

        /// <summary>
        /// A preview event, so a press on a button inside the cell activates it too.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            IsActive = true;
            base.OnPreviewMouseDown(e);
        }
    }
}
