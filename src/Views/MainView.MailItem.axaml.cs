/*
 * Builds, in code, the visual tree for one entry of the message list. It has a header grid with a
 * round initials avatar, a column of sender, subject and preview lines, and a strip with the
 * attachment marker, date and size. Every value comes from bindings by property name, so the tree
 * shows nothing until a data context carrying those properties reaches its root. Read and unread
 * styling comes from pairs of text blocks that show or hide on the same flag.
 */
using Avalonia.Controls;
using System;
using EvroFen.ViewModels;
using CredentialManagement;

using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using EvroFen.Helpers;
using EvroFen.Views;

namespace EvroFen.Views
{
    public partial class MainView : UserControl
    {
        // Builds one entry of the message list.
        private Control BuildMailItem()
        {
            // The returned grid is the element whose inherited data context feeds every binding
            // below.
            var root = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto") };

            // The Auto columns size to the avatar and the info strip, and the star column gives
            // the details whatever width is left. For example, a 400-wide row with a 40-wide
            // avatar and a 120-wide strip leaves 240 for the text lines.
            var header = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
            Grid.SetRow(header, 0);
            root.Children.Add(header);

            // Round avatar with the sender's initials
            var avatar = new Border
            {
                Width = 40,
                Height = 40,
                CornerRadius = new CornerRadius(20)
            };
            // A corner radius of 20 is half of the 40 side, so the border draws as a circle.
            Grid.SetColumn(avatar, 0);
            avatar.Bind(Border.BackgroundProperty, new Binding("RandomColor"));
            header.Children.Add(avatar);

            var initials = new TextBlock
            {
                FontWeight = FontWeight.SemiBold,
                FontSize = 16,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            initials.Bind(TextBlock.TextProperty, new Binding("Initials"));
            avatar.Child = initials;

            // Sender, subject and preview
            var details = new Grid
            {
                Margin = new Thickness(10, 0, 0, 0),
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto")
            };
            Grid.SetColumn(details, 1);
            header.Children.Add(details);

            var lines = new StackPanel
            {
                Spacing = 6,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };
            details.Children.Add(lines);

            var senderRead = new TextBlock { Opacity = 0.9 };
            senderRead.Classes.Add("NoWrapEllipses");
            senderRead.Bind(TextBlock.TextProperty, new Binding("SenderName"));
            senderRead.Bind(Visual.IsVisibleProperty, new Binding("IsRead"));
            lines.Children.Add(senderRead);

            var senderUnread = new TextBlock();
            senderUnread.Classes.Add("NoWrapEllipses");
            senderUnread.Bind(TextBlock.TextProperty, new Binding("SenderName"));
            // The "!" negates IsRead, so for any value of the flag exactly one of the two sender
            // blocks is visible; the subject pair below works the same way.
            senderUnread.Bind(Visual.IsVisibleProperty, new Binding("!IsRead"));
            lines.Children.Add(senderUnread);

            var subjectRead = new TextBlock { FontSize = 14 };
            subjectRead.Classes.Add("NoWrapEllipses");
            subjectRead.Bind(TextBlock.TextProperty, new Binding("Subject"));
            subjectRead.Bind(Visual.IsVisibleProperty, new Binding("IsRead"));
            lines.Children.Add(subjectRead);

            var subjectUnread = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                FontSize = 14
            };
            subjectUnread.Classes.Add("NoWrapEllipses");
            subjectUnread.Bind(TextBlock.TextProperty, new Binding("Subject"));
            // The dynamic resource keeps the unread subject tied to SystemAccentColor, so a later
            // change of that resource is picked up by items already built.
            subjectUnread.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SystemAccentColor"));
            subjectUnread.Bind(Visual.IsVisibleProperty, new Binding("!IsRead"));
            lines.Children.Add(subjectUnread);

            var preview = new TextBlock
            {
                FontSize = 14,
                Opacity = 0.7
            };
            preview.Classes.Add("NoWrapEllipses");
            preview.Bind(TextBlock.TextProperty, new Binding("TrimmedBody"));
            // The converter turns a null or empty preview into false, so the line is hidden and
            // takes no space in the stack.
            preview.Bind(Visual.IsVisibleProperty, new Binding("TrimmedBody") { Converter = StringConverters.IsNotNullOrEmpty });
            lines.Children.Add(preview);

            // Attachment marker, date and size
            var info = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 5,
                Margin = new Thickness(5, 0, 0, 0)
            };
            Grid.SetColumn(info, 2);
            header.Children.Add(info);

            var attachIcon = new PathIcon
            {
                Width = 14,
                VerticalAlignment = VerticalAlignment.Center
            };
            // The geometry is looked up once, when the item is built, starting from this view. If
            // it is missing or is not a Geometry, Data stays null and the icon draws nothing.
            if (this.TryFindResource("AttachRegular", out var attachData))
                attachIcon.Data = attachData as Geometry;
            attachIcon.Bind(Visual.IsVisibleProperty, new Binding("HasAttachment"));
            info.Children.Add(attachIcon);

            // The top margin of 10, together with centred alignment, sets the date lower than the
            // size beside it.
            var date = new TextBlock
            {
                Margin = new Thickness(0, 10, 0, 0),
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center
            };
            date.Bind(TextBlock.TextProperty, new Binding("Date"));
            info.Children.Add(date);

            var size = new TextBlock
            {
                Margin = new Thickness(5, 0, 10, 0),
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Date and Size are shown through the binding's default string conversion, so any
            // formatting has to happen in the bound properties themselves.
            size.Bind(TextBlock.TextProperty, new Binding("Size"));
            info.Children.Add(size);

            return root;
        }
    }
}
