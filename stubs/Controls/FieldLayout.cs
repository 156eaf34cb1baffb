// Stand-ins for the third-party grid's field descriptions, filled from XAML.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;

namespace Infragistics.Windows.DataPresenter
{
    [ContentProperty("Fields")]
    public class FieldLayout
    {
        public List<Field> Fields { get; } = new List<Field>();
    }

    /// <summary>
    /// A column showing the item's property called Name.
    /// </summary>
    public class Field
    {
        public string Name { get; set; }

        public string Label { get; set; }

        public FieldSettings Settings { get; set; }
    }

    /// <summary>
    /// A column bound to no property.
    /// </summary>
    public class UnboundField : Field
    {
    }

    public class FieldSettings
    {
        public Style CellValuePresenterStyle { get; set; }
    }

    public class FieldLayoutSettings
    {
        public bool AutoGenerateFields { get; set; }
    }
}
