/*
 * Builds the text cells for two result lists, each a small 12-point TextBlock that cuts off
 * overflowing text with an ellipsis.
 */
namespace LibraryAligner.App {
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Data;
    using Avalonia.Media;

    public partial class MainWindow : Window {

        private static Control BuildCountsResultItem() {
            var text = new TextBlock {
                TextTrimming = TextTrimming.CharacterEllipsis,
                Margin = new Thickness(6, 3),
                FontSize = 12
            };
            // An empty Binding has no path, so the text comes from the item object itself rather
            // than from one of its properties.
            text.Bind(TextBlock.TextProperty, new Binding());
            return text;
        }

        /// <summary>
        /// Builds the same cell as the counts builder, but as a separate method, so a change to one
        /// leaves the other unchanged.
        /// </summary>
        private static Control BuildAdvancedResultItem() {
            var text = new TextBlock {
                TextTrimming = TextTrimming.CharacterEllipsis,
                Margin = new Thickness(6, 3),
                FontSize = 12
            };
            text.Bind(TextBlock.TextProperty, new Binding());
            return text;
        }
    }
}
