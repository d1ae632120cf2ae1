/*
 * Builds two display pieces in code: a menu entry and a horizontal row, each filled entirely by
 * bindings. Neither method sets a data context, so every binding path resolves against the item
 * object the surrounding menu or list gives them.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;

namespace EvroFen.Views
{
    public partial class MainView : UserControl
    {
        // Menu entry showing the account; clicking it opens the account actions
        private MenuItem BuildUserMenuItem()
        {
            var menuItem = new MenuItem();
            // The ! indexer binds the menu entry's header to the account's Username, so the
            // label follows that value.
            menuItem[!HeaderedSelectingItemsControl.HeaderProperty] = new Binding("Username");
            menuItem.Click += Username_Click;
            return menuItem;
        }

        // Row with an optional icon, a title and an optional dimmed description
        private static StackPanel BuildItemRow()
        {
            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 10d,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Stretch
            };

            var icon = new PathIcon { Width = 16d };
            // Icon supplies the path geometry, and IsIconVisible hides the fixed 16-wide icon when
            // false, so the title starts at the left edge.
            icon[!PathIcon.DataProperty] = new Binding("Icon");
            icon[!IsVisibleProperty] = new Binding("IsIconVisible");
            panel.Children.Add(icon);

            var title = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            title[!TextBlock.TextProperty] = new Binding("Name");
            panel.Children.Add(title);

            var description = new TextBlock
            {
                Opacity = 0.7,
                VerticalAlignment = VerticalAlignment.Center
            };
            description[!TextBlock.TextProperty] = new Binding("Count");
            // IsCountVisible hides the dimmed text when false, so a row without a description
            // shows only the title.
            description[!IsVisibleProperty] = new Binding("IsCountVisible");
            panel.Children.Add(description);

            return panel;
        }
    }
}
