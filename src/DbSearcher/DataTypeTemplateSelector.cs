using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace DBSearch {
    /// <summary>
    /// Selects the applicable template for table type MetaData.
    /// </summary>
    public class DataTypeTemplateSelector : DataTemplateSelector {

        /// <summary>
        /// Returns the template based on the base type.
        /// </summary>
        /// <param name="item">The type template.</param>
        /// <param name="container">The window dependencies.</param>
        /// <returns>The template based on the item.</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container) {
            // Only rows of the loaded type table arrive as DataRowView; other items, such as the
            // .NET type strings, fall through to the default template.
            Window window = System.Windows.Application.Current.MainWindow;

            if (item is System.Data.DataRowView)
                return window.FindResource("DataTypes") as DataTemplate;

            // Without a matching key the base selector returns null, so the item is shown with its
            // default text.
            return base.SelectTemplate(item, container);
        }
    }
}
