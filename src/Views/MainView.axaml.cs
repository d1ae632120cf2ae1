/*
 * Builds the whole main view in code and wires its events. InitializeComponent puts a tab strip of
 * toolbars in row 0 and, in row 1, either a three-column mail area (folder tree, message list,
 * preview) or a panel asking for a first account. Which one shows depends on whether
 * ImapClient is null. Every binding is a path on the DataContext, and the click handlers
 * open their dialogs as modal windows. The create methods assign FolderTree, ListView and
 * MailPreview, which the handlers later read.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.VisualTree;
using Avalonia.Xaml.Interactivity;
using AvaloniaWebView;
using EvroFen.Models;
using EvroFen.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace EvroFen.Views;

public partial class MainView : UserControl
{
    /// <summary>
    /// Set while CreateMailGrid and its helpers run inside InitializeComponent. The null!
    /// initialiser only quiets nullable warnings, so any read before that build finds null.
    /// </summary>
    private TreeView FolderTree = null!;
    private ListBox ListView = null!;
    private WebView MailPreview = null!;

    /// <summary>
    /// Adds two styles to this control's Styles. The first strips the border from every
    /// FlyoutPresenter below it, such as the add-account menu and the message "More" menu. The
    /// second gives TextBoxes with the searchFilter class a transparent, underline-only look. Row 1
    /// holds both the mail grid and the no-account panel; their visibility bindings use opposite
    /// null converters on the same property, so only one shows. The name scope is registered after
    /// the build because the create calls are what set the three fields. Complete then closes the
    /// scope to further registrations.
    /// </summary>
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
        Styles.Add(new Style(x => x.OfType<FlyoutPresenter>())
        {
            Setters =
            {
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0))
            }
        });

        Styles.Add(new Style(x => x.OfType<TextBox>().Class("searchFilter"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0, 0, 0, 1)),
                new Setter(Layoutable.MarginProperty, new Thickness(20, 7.5, 0, 7.5)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(0))
            }
        });

        var rootGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*")
        };

        var dockPanel = new DockPanel();
        Grid.SetRow(dockPanel, 0);

        var tabControl = new TabControl();
        DockPanel.SetDock(tabControl, Dock.Top);
        tabControl.Items.Add(CreateHomeTab());
        tabControl.Items.Add(CreateHelpTab());
        dockPanel.Children.Add(tabControl);

        rootGrid.Children.Add(dockPanel);
        rootGrid.Children.Add(CreateMailGrid());
        rootGrid.Children.Add(CreateNoAccountPanel());

        Content = rootGrid;

        var nameScope = new NameScope();
        nameScope.Register("FolderTree", FolderTree);
        nameScope.Register("ListView", ListView);
        nameScope.Register("MailPreview", MailPreview);
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Holds the account entry points and the licence buttons. Buy and Activate and the separators
    /// before them are all bound to IsDemo, so they hide or show as a group. The separator
    /// after Add Account has no binding and always shows.
    /// </summary>
    private TabItem CreateHomeTab()
    {
        // TopEdgeAlignedLeft anchors the menu to the button's top-left edge. The -3 and 3 offsets
        // then shift it slightly left and down from there.
        var addAccountMenu = new MenuFlyout
        {
            Placement = PlacementMode.TopEdgeAlignedLeft,
            HorizontalOffset = -3,
            VerticalOffset = 3
        };

        // Its children come from RecentAccounts through ItemsSource, so each recent account
        // becomes a submenu entry. An empty collection leaves the item with no submenu.
        var recentAccountsItem = new MenuItem
        {
            Padding = new Thickness(10),
            Header = CreateMenuHeader("MailReadRegular", "Open recent account")
        };
        addAccountMenu.Opening += (_, _) =>
        {
            recentAccountsItem.Items.Clear();
            foreach (var account in (DataContext as MainViewModel)?.RecentAccounts ?? [])
            {
                var accountItem = BuildUserMenuItem();
                accountItem.DataContext = account;
                recentAccountsItem.Items.Add(accountItem);
            }
        };
        addAccountMenu.Items.Add(recentAccountsItem);

        var addAccountItem = new MenuItem
        {
            Padding = new Thickness(10),
            Margin = new Thickness(0, 3, 0, 0),
            Header = CreateMenuHeader("MailAddRegular", "Add account")
        };
        // The same handler is hooked to the split button's main part and to the no-account panel's
        // button. All three paths open the same add-account flow.
        addAccountItem.Click += AddAccountMenuItem_Click;
        addAccountMenu.Items.Add(addAccountItem);

        var manageAccountsItem = new MenuItem
        {
            Padding = new Thickness(10),
            Margin = new Thickness(0, 3, 0, 0),
            Header = CreateMenuHeader("MailCopyRegular", "Manage accounts")
        };
        manageAccountsItem.Click += ManageAccounts_Click;
        addAccountMenu.Items.Add(manageAccountsItem);

        var addAccountTip = CreateToolTipContent("Add Account", "Click to add an account.");
        addAccountTip.Background = Brushes.Transparent;

        // A SplitButton raises Click from its main area and opens Flyout from its arrow area. So
        // one press adds an account, while the arrow offers recent accounts, add and manage.
        var addAccountButton = new SplitButton
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            Height = 32,
            Background = Brushes.Transparent,
            Flyout = addAccountMenu,
            Content = CreateToolBarContent("AddCircleRegular", "Add Account")
        };
        addAccountButton.Classes.Add("toolBarButton");
        // The main part goes straight to the add flow, the same as the flyout's "Add account"
        // item.
        addAccountButton.Click += AddAccountMenuItem_Click;
        ToolTip.SetTip(addAccountButton, addAccountTip);

        var exportButton = new Button
        {
            Height = 32,
            Background = Brushes.Transparent,
            Content = CreateToolBarContent("ShareRegular", "Export")
        };
        exportButton.Classes.Add("toolBarButton");
        // ExportButton_Click awaits the view model's export and then refreshes the account
        // display.
        exportButton.Click += ExportButton_Click;
        ToolTip.SetPlacement(exportButton, PlacementMode.Bottom);

        var backupButton = new Button
        {
            Height = 32,
            Background = Brushes.Transparent,
            Content = CreateToolBarContent("SaveRegular", "Backup")
        };
        backupButton.Classes.Add("toolBarButton");
        backupButton.Click += BackupButton_Click;
        ToolTip.SetPlacement(backupButton, PlacementMode.Bottom);
        ToolTip.SetTip(backupButton, CreateToolTipContent("Backup", "Click to create a backup job."));

        var backupMultipleButton = new Button
        {
            Height = 32,
            Background = Brushes.Transparent,
            Content = CreateToolBarContent("MailCopyRegular", "Backup Multiple Accounts")
        };
        backupMultipleButton.Classes.Add("toolBarButton");
        backupMultipleButton.Click += BackupMultipleAccountButton_Click;
        ToolTip.SetPlacement(backupMultipleButton, PlacementMode.Bottom);
        ToolTip.SetTip(backupMultipleButton, CreateToolTipContent("Backup Multiple Accounts", "Click to back up several accounts."));

        var buySeparator = CreateToolBarSeparator();
        // This shares the IsDemo binding with the Buy button, so the gap vanishes together
        // with the button.
        buySeparator.Bind(Visual.IsVisibleProperty, new Binding("IsDemo"));

        var buyButton = new Button
        {
            Height = 32,
            Background = Brushes.Transparent,
            Content = CreateToolBarContent("CartRegular", "Buy Now")
        };
        buyButton.Classes.Add("toolBarButton");
        buyButton.Click += BuyButton_Click;
        buyButton.Bind(Visual.IsVisibleProperty, new Binding("IsDemo"));
        ToolTip.SetPlacement(buyButton, PlacementMode.Bottom);
        // The tooltip is a two-line panel built by CreateToolTipContent, a title and a smaller
        // description.
        ToolTip.SetTip(buyButton, CreateToolTipContent("Buy License", "Click to purchase the license."));

        var activateSeparator = CreateToolBarSeparator();
        activateSeparator.Bind(Visual.IsVisibleProperty, new Binding("IsDemo"));

        var activateButton = new Button
        {
            Height = 32,
            Background = Brushes.Transparent,
            Content = CreateToolBarContent("ShieldErrorRegular", "Activate")
        };
        activateButton.Classes.Add("toolBarButton");
        activateButton.Click += ActivateButton_Click;
        activateButton.Bind(Visual.IsVisibleProperty, new Binding("IsDemo"));
        ToolTip.SetPlacement(activateButton, PlacementMode.Bottom);

        // Children are added in the order they appear left to right, with 2 pixels of spacing
        // between them.
        var toolBar = new StackPanel
        {
            Spacing = 2,
            Orientation = Orientation.Horizontal
        };
        toolBar.Children.Add(addAccountButton);
        toolBar.Children.Add(CreateToolBarSeparator());
        toolBar.Children.Add(exportButton);
        toolBar.Children.Add(CreateToolBarSeparator());
        toolBar.Children.Add(backupButton);
        toolBar.Children.Add(CreateToolBarSeparator());
        toolBar.Children.Add(backupMultipleButton);
        toolBar.Children.Add(buySeparator);
        toolBar.Children.Add(buyButton);
        toolBar.Children.Add(activateSeparator);
        toolBar.Children.Add(activateButton);

        return CreateTab("Home", toolBar);
    }

    /// <summary>
    /// Holds About, Guide and Offline Activation. Only Offline Activation is bound to
    /// IsDemo. The two separators before it stay visible even when it is hidden.
    /// </summary>
    private TabItem CreateHelpTab()
    {
        var aboutButton = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            Height = 32,
            Background = Brushes.Transparent,
            Content = CreateToolBarContent("InfoRegular", "About")
        };
        aboutButton.Classes.Add("toolBarButton");
        aboutButton.Click += AboutButton_Click;
        ToolTip.SetTip(aboutButton, CreateToolTipContent("About", "Click to see info about this software."));

        var guideButton = new Button
        {
            Height = 32,
            Background = Brushes.Transparent,
            Content = CreateToolBarContent("BookInformationRegular", "Guide")
        };
        guideButton.Classes.Add("toolBarButton");
        guideButton.Click += SoftwareGuideButton_Click;
        ToolTip.SetPlacement(guideButton, PlacementMode.Bottom);
        ToolTip.SetTip(guideButton, CreateToolTipContent("Software Guide", "Click to open software guide."));

        var offlineActivationButton = new Button
        {
            Height = 32,
            Background = Brushes.Transparent,
            Content = CreateToolBarContent("ShieldErrorRegular", "Offline Activation")
        };
        offlineActivationButton.Classes.Add("toolBarButton");
        offlineActivationButton.Click += OfflineActivationButton_Click;
        offlineActivationButton.Bind(Visual.IsVisibleProperty, new Binding("IsDemo"));
        ToolTip.SetPlacement(offlineActivationButton, PlacementMode.Bottom);
        ToolTip.SetTip(offlineActivationButton, CreateToolTipContent("Offline Activation", "Click to activate offline."));

        var toolBar = new StackPanel
        {
            Spacing = 2,
            Orientation = Orientation.Horizontal
        };
        toolBar.Children.Add(aboutButton);
        // This separator is a fixed LightGray panel. It does not use the theme resource that
        // CreateToolBarSeparator binds, so its colour stays the same across themes.
        toolBar.Children.Add(new Panel { Width = 0.5, Background = Brushes.LightGray, Height = 25, Margin = new Thickness(5, 0, 5, 0) });
        toolBar.Children.Add(guideButton);
        toolBar.Children.Add(new Panel { Width = 0.5, Background = Brushes.LightGray, Height = 25, Margin = new Thickness(5, 0, 5, 0) });
        toolBar.Children.Add(offlineActivationButton);

        return CreateTab("Help", toolBar);
    }

    /// <summary>
    /// Star columns share the width 2:3:5. In a 1000-pixel wide grid, for example, that gives 200
    /// pixels for the tree, 300 for the list and 500 for the preview. The grid sits in row 1 next
    /// to the no-account panel.
    /// </summary>
    private Grid CreateMailGrid()
    {
        var mailGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("2*,3*,5*"),
            Margin = new Thickness(0, 10, 0, 0)
        };
        Grid.SetRow(mailGrid, 1);
        // This is shown only while ImapClient is not null. An empty but non-null list still
        // shows the mail area rather than the no-account panel.
        mailGrid.Bind(Visual.IsVisibleProperty, new Binding("ImapClient") { Converter = FindConverter("IsNotNullConverter") });

        FolderTree = new TreeView
        {
            Name = "FolderTree",
            Margin = new Thickness(0, 5, 8, 5),
            SelectionMode = SelectionMode.Single
        };
        Grid.SetColumn(FolderTree, 0);
        // Nodes supplies the nodes. SelectedNode is kept in step in both directions, and
        // the header's folder name reads it as SelectedNode.Name.
        FolderTree.Bind(ItemsControl.ItemsSourceProperty, new Binding("Nodes"));
        FolderTree.Bind(TreeView.SelectedItemProperty, new Binding("SelectedNode") { Mode = BindingMode.TwoWay });
        // Besides the two-way binding, each selection change goes to the view model with the
        // ListView, so the view model can act on the message list directly.
        FolderTree.SelectionChanged += TreeView_SelectionChanged;
        FolderTree.ItemTemplate = new FuncTreeDataTemplate<TreeNode>((_, _) => BuildItemRow(), node => node.Nodes);
        // The style sets IsExpanded true on every TreeViewItem, so folders start expanded. It also
        // removes padding and rounds the item corners.
        FolderTree.Styles.Add(new Style(x => x.OfType<TreeViewItem>())
        {
            Setters =
            {
                new Setter(TreeViewItem.IsExpandedProperty, true),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(5))
            }
        });
        mailGrid.Children.Add(FolderTree);

        mailGrid.Children.Add(CreateMessageList());
        mailGrid.Children.Add(CreateMessagePreview());

        // This shares column 2 with the preview grid. The two use IsNullConverter and
        // IsNotNullConverter on SelectedMessage, so exactly one of them is visible.
        var noSelectionPanel = new StackPanel
        {
            Margin = new Thickness(0, 10, 0, 0),
            Spacing = 30,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(noSelectionPanel, 2);
        noSelectionPanel.Bind(Visual.IsVisibleProperty, new Binding("SelectedMessage") { Converter = FindConverter("IsNullConverter") });
        noSelectionPanel.Children.Add(new Image
        {
            Source = LoadImage("open_file_image.png"),
            Width = 100,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        });
        noSelectionPanel.Children.Add(new TextBlock
        {
            Text = "Select a message to view",
            HorizontalAlignment = HorizontalAlignment.Center,
            Opacity = 0.9
        });
        mailGrid.Children.Add(noSelectionPanel);

        return mailGrid;
    }

    /// <summary>
    /// Row 0 holds a header with the folder name and a loading indicator. Row 1 is shared by the
    /// ListView, shown when HasMessages is true, and an empty-folder panel, shown when it is false.
    /// </summary>
    private Grid CreateMessageList()
    {
        var messageListGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("*"),
            Margin = new Thickness(0, 5, 0, 0)
        };
        Grid.SetColumn(messageListGrid, 1);

        var messageListBorder = new Border
        {
            Padding = new Thickness(3),
            CornerRadius = new CornerRadius(5, 5, 0, 0),
            ClipToBounds = true
        };
        Grid.SetRow(messageListBorder, 0);
        // DynamicResourceExtension keeps the brush linked to the resource, so it follows theme
        // changes at run time.
        messageListBorder.Bind(Border.BackgroundProperty, new DynamicResourceExtension("SystemControlBackgroundChromeMediumLowBrush"));

        var messageListContent = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*")
        };

        var folderHeader = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto"),
            Margin = new Thickness(10)
        };
        Grid.SetRow(folderHeader, 0);

        var folderName = new TextBlock
        {
            TextTrimming = TextTrimming.CharacterEllipsis,
            TextWrapping = TextWrapping.NoWrap,
            FontSize = 16,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(0, 0, 10, 0)
        };
        Grid.SetColumn(folderName, 0);
        folderName.Bind(TextBlock.TextProperty, new Binding("SelectedNode.Name"));
        // The tooltip binds to the TextBlock's own Text through a Self relative source. Long
        // folder names cut off by the ellipsis can then be read in full on hover.
        folderName.Bind(ToolTip.TipProperty, new Binding("Text") { RelativeSource = new RelativeSource(RelativeSourceMode.Self) });
        folderHeader.Children.Add(folderName);

        // Visible only while IsLoading is true. It stacks a full white 360-degree ring under an
        // 80-degree arc in the accent colour, both 20 by 20.
        var loadingIndicator = new Grid
        {
            Height = 20,
            Width = 20,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        Grid.SetColumn(loadingIndicator, 1);
        loadingIndicator.Bind(Visual.IsVisibleProperty, new Binding("IsLoading"));
        loadingIndicator.Children.Add(new Avalonia.Controls.Shapes.Arc
        {
            StartAngle = 0,
            SweepAngle = 360,
            Stroke = Brushes.White,
            StrokeThickness = 2
        });

        var spinner = new Avalonia.Controls.Shapes.Arc
        {
            StartAngle = 0,
            SweepAngle = 80,
            StrokeThickness = 2
        };
        // The Spinner class lets styles that match it target this arc.
        spinner.Classes.Add("Spinner");
        spinner.Bind(Avalonia.Controls.Shapes.Shape.StrokeProperty, new DynamicResourceExtension("SystemAccentColor"));
        loadingIndicator.Children.Add(spinner);
        folderHeader.Children.Add(loadingIndicator);

        messageListContent.Children.Add(folderHeader);

        // Selection reaches the view model twice: through the two-way SelectedMessage binding and
        // through ListBox_SelectionChanged. The handler also sets SelectedMessages and
        // HasSelectedMessage.
        ListView = new ListBox
        {
            Name = "ListView",
            BorderThickness = new Thickness(0, 2, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        };
        Grid.SetRow(ListView, 1);
        ListView.Bind(ItemsControl.ItemsSourceProperty, new Binding("FilteredMessages"));
        ListView.Bind(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("SystemBaseLowColor"));
        ListView.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedMessage") { Mode = BindingMode.TwoWay });
        ListView.Bind(Visual.IsVisibleProperty, new Binding("HasMessages"));
        ListView.SelectionChanged += ListBox_SelectionChanged;
        ListView.ItemTemplate = new FuncDataTemplate<MessageInfo>((_, _) => BuildMailItem());

        // Attaches the project's ScrollBottomBehavior to the list through Interaction. Its Command
        // is bound to LoadMoreCommand on the DataContext.
        var scrollBottomBehavior = new EvroFen.Controls.ScrollBottomBehavior();
        scrollBottomBehavior.Bind(EvroFen.Controls.ScrollBottomBehavior.CommandProperty, new Binding("LoadMoreCommand"));
        Interaction.GetBehaviors(ListView).Add(scrollBottomBehavior);

        // Each item gets a 2-pixel bottom border in SystemBaseLowColor, which draws a divider
        // between messages.
        ListView.Styles.Add(new Style(x => x.OfType<ListBoxItem>())
        {
            Setters =
            {
                new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("SystemBaseLowColor")),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0, 0, 0, 2))
            }
        });
        messageListContent.Children.Add(ListView);

        var emptyFolderPanel = new StackPanel
        {
            Margin = new Thickness(0, 10, 0, 0),
            Spacing = 30,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetRow(emptyFolderPanel, 1);
        // The leading "!" in the path is Avalonia's binding negation, so this panel shows exactly
        // when the ListView is hidden.
        emptyFolderPanel.Bind(Visual.IsVisibleProperty, new Binding("!HasMessages"));
        emptyFolderPanel.Children.Add(new Image
        {
            Source = LoadImage("empty_folder_image.png"),
            Width = 80,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        });
        emptyFolderPanel.Children.Add(new TextBlock
        {
            Text = "Folder is empty",
            HorizontalAlignment = HorizontalAlignment.Center,
            Opacity = 0.9
        });
        messageListContent.Children.Add(emptyFolderPanel);

        messageListBorder.Child = messageListContent;
        messageListGrid.Children.Add(messageListBorder);

        return messageListGrid;
    }

    /// <summary>
    /// The rows are subject, sender, attachments and, in the star row, the HTML body, which takes
    /// the remaining height. The whole grid shows only while SelectedMessage is not null.
    /// </summary>
    private Grid CreateMessagePreview()
    {
        var previewGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*"),
            Margin = new Thickness(20, 5, 0, 0)
        };
        Grid.SetColumn(previewGrid, 2);
        previewGrid.Bind(Visual.IsVisibleProperty, new Binding("SelectedMessage") { Converter = FindConverter("IsNotNullConverter") });

        var subjectRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Margin = new Thickness(0, 0, 0, 10),
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        Grid.SetRow(subjectRow, 0);

        var bookmarkIcon = new PathIcon
        {
            Data = FindIcon("BookmarkRegular"),
            Height = 16,
            Margin = new Thickness(0, 0, 5, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(bookmarkIcon, 0);
        subjectRow.Children.Add(bookmarkIcon);

        var subject = new TextBlock
        {
            FontSize = 20,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Center
        };
        subject.Classes.Add("NoWrapEllipses");
        Grid.SetColumn(subject, 1);
        subject.Bind(TextBlock.TextProperty, new Binding("SelectedMessage.Subject"));
        subject.Bind(ToolTip.TipProperty, new Binding("SelectedMessage.Subject"));
        subjectRow.Children.Add(subject);

        // PlacementMode.Pointer opens the Save/Print menu at the mouse position, offset by 2
        // pixels on each axis.
        var messageMenu = new MenuFlyout
        {
            Placement = PlacementMode.Pointer,
            HorizontalOffset = 2,
            VerticalOffset = 2
        };

        var saveItem = new MenuItem
        {
            Header = "Save",
            Icon = new PathIcon { Data = FindIcon("SaveRegular"), Margin = new Thickness(0, 0, 5, 0) }
        };
        // The clicked message travels as the menu item's CommandParameter, which the click
        // handlers read instead of looking up the selection.
        saveItem.Bind(MenuItem.CommandParameterProperty, new Binding("SelectedMessage"));
        saveItem.Click += SaveMessage_Click;
        messageMenu.Items.Add(saveItem);

        var printItem = new MenuItem
        {
            Header = "Print",
            Icon = new PathIcon { Data = FindIcon("PrintRegular"), Margin = new Thickness(0, 0, 5, 0) }
        };
        printItem.Bind(MenuItem.CommandParameterProperty, new Binding("SelectedMessage"));
        printItem.Click += PrintMessage_Click;
        messageMenu.Items.Add(printItem);

        var moreButton = new Button
        {
            Background = Brushes.Transparent,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Flyout = messageMenu,
            Content = new PathIcon
            {
                Data = FindIcon("MoreVerticalRegular"),
                Height = 14,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            }
        };
        Grid.SetColumn(moreButton, 2);
        ToolTip.SetTip(moreButton, "More");
        subjectRow.Children.Add(moreButton);

        previewGrid.Children.Add(subjectRow);

        var senderRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Margin = new Thickness(0, 5, 15, 10)
        };
        Grid.SetRow(senderRow, 1);

        // The avatar is 50 by 50 with a corner radius of 25, half its size, so the coloured border
        // is drawn as a circle around the initials.
        var initials = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            FontSize = 20,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        initials.Bind(TextBlock.TextProperty, new Binding("SelectedMessage.Initials"));

        var avatar = new Border
        {
            Width = 50,
            Height = 50,
            CornerRadius = new CornerRadius(25),
            Child = initials
        };
        Grid.SetColumn(avatar, 0);
        avatar.Bind(Border.BackgroundProperty, new Binding("SelectedMessage.RandomColor"));
        senderRow.Children.Add(avatar);

        var addressGrid = new Grid
        {
            Margin = new Thickness(10, 5, 0, 0),
            RowDefinitions = new RowDefinitions("Auto,Auto")
        };
        Grid.SetColumn(addressGrid, 1);

        var addressPanel = new StackPanel
        {
            Spacing = 3,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        };

        var fromText = new TextBlock();
        // The same From text is used as the tooltip, so an address cut off by the NoWrapEllipses
        // class can still be read.
        fromText.Bind(ToolTip.TipProperty, new Binding("SelectedMessage.DisplayFrom"));
        fromText.Classes.Add("NoWrapEllipses");
        Grid.SetRow(fromText, 0);
        fromText.Bind(TextBlock.TextProperty, new Binding("SelectedMessage.DisplayFrom"));
        addressPanel.Children.Add(fromText);

        var toText = new TextBlock
        {
            FontSize = 12
        };
        toText.Classes.Add("NoWrapEllipses");
        Grid.SetRow(toText, 1);
        toText.Bind(TextBlock.TextProperty, new Binding("SelectedMessage.DisplayTo"));
        addressPanel.Children.Add(toText);

        addressGrid.Children.Add(addressPanel);
        senderRow.Children.Add(addressGrid);

        var datePanel = new StackPanel
        {
            Orientation = Orientation.Vertical,
            Spacing = 5,
            Margin = new Thickness(5, 0, 10, 0)
        };
        Grid.SetColumn(datePanel, 2);

        var dateText = new TextBlock
        {
            Margin = new Thickness(0, 10, 0, 0),
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        dateText.Bind(TextBlock.TextProperty, new Binding("SelectedMessage.Date"));
        datePanel.Children.Add(dateText);

        var timeText = new TextBlock
        {
            Margin = new Thickness(5, 0, 10, 0),
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        timeText.Bind(TextBlock.TextProperty, new Binding("SelectedMessage.Time"));
        datePanel.Children.Add(timeText);

        senderRow.Children.Add(datePanel);
        previewGrid.Children.Add(senderRow);

        // The item source is the DataContext's Attachments collection. The row's visibility, by
        // contrast, follows SelectedMessage.HasAttachment.
        var attachmentsList = new ItemsControl
        {
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        attachmentsList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Attachments"));
        attachmentsList.ItemTemplate = (IDataTemplate)Resources["AttachmentCard"];

        // Vertical scrolling is disabled and horizontal scrolling is automatic, so a long
        // attachment list scrolls sideways inside a row at least 50 pixels tall.
        var attachmentsViewer = new ScrollViewer
        {
            MinHeight = 50,
            Padding = new Thickness(5, 5, 0, 15),
            Margin = new Thickness(0, 0, 5, 5),
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Content = attachmentsList
        };
        Grid.SetRow(attachmentsViewer, 2);
        attachmentsViewer.Bind(Visual.IsVisibleProperty, new Binding("SelectedMessage.HasAttachment"));
        previewGrid.Children.Add(attachmentsViewer);

        MailPreview = new WebView
        {
            Name = "MailPreview",
            Margin = new Thickness(0, 5, 0, 0),
            CornerRadius = new CornerRadius(5)
        };
        Grid.SetRow(MailPreview, 3);
        // The HTML body goes through the MailBodyThemeConverter resource before the WebView
        // receives it as HtmlContent.
        MailPreview.Bind(WebView.HtmlContentProperty, new Binding("SelectedMessage.DisplayBody") { Converter = FindConverter("MailBodyThemeConverter") });
        previewGrid.Children.Add(MailPreview);

        return previewGrid;
    }

    /// <summary>
    /// Placed in row 1 over the same cell as the mail grid. It is visible only while
    /// ImapClient is null, which is the inverse of the mail grid's binding.
    /// </summary>
    private StackPanel CreateNoAccountPanel()
    {
        var noAccountPanel = new StackPanel
        {
            Margin = new Thickness(0, 10, 0, 0),
            Spacing = 30,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetRow(noAccountPanel, 1);
        noAccountPanel.Bind(Visual.IsVisibleProperty, new Binding("ImapClient") { Converter = FindConverter("IsNullConverter") });

        noAccountPanel.Children.Add(new Image
        {
            Source = LoadImage("open_file_image.png"),
            Width = 200,
            HorizontalAlignment = HorizontalAlignment.Center
        });

        var addAccountContent = new StackPanel
        {
            Orientation = Orientation.Horizontal
        };
        addAccountContent.Children.Add(new PathIcon
        {
            Data = FindIcon("AddCircleRegular"),
            FontWeight = FontWeight.Bold,
            Opacity = 0.7,
            HorizontalAlignment = HorizontalAlignment.Center
        });
        addAccountContent.Children.Add(new TextBlock
        {
            Text = "Add Account",
            Margin = new Thickness(10, 0, 0, 0),
            Opacity = 0.9,
            VerticalAlignment = VerticalAlignment.Center
        });

        var addAccountPanel = new Panel();
        addAccountPanel.Children.Add(addAccountContent);

        var openFileButton = new Button
        {
            Padding = new Thickness(8),
            FontSize = 16,
            HorizontalAlignment = HorizontalAlignment.Center,
            Content = addAccountPanel
        };
        openFileButton.Classes.Add("primaryButton");
        ToolTip.SetTip(openFileButton, "Open File");
        // A click goes to AddAccountMenuItem_Click, so the first account is added through the same
        // flow as the toolbar.
        openFileButton.Click += AddAccountMenuItem_Click;
        noAccountPanel.Children.Add(openFileButton);

        return noAccountPanel;
    }

    /// <summary>
    /// Wraps a toolbar in a rounded, 1-pixel bordered panel whose background follows the theme
    /// resource. It then uses that panel as the content of a tab with the given header.
    /// </summary>
    private static TabItem CreateTab(string header, Control toolBar)
    {
        var border = new Border
        {
            Margin = new Thickness(0, 2, 0, 0),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(5),
            Padding = new Thickness(2),
            Child = toolBar
        };
        border.Bind(Border.BackgroundProperty, new DynamicResourceExtension("SystemControlBackgroundChromeMediumLowBrush"));

        return new TabItem
        {
            Header = header,
            FontSize = 14,
            Padding = new Thickness(10),
            Margin = new Thickness(10, 0, 0, 0),
            Content = border
        };
    }

    /// <summary>
    /// Lays out a 16-pixel icon looked up by resource key, then the label, 10 pixels apart. It is
    /// used for the add-account flyout entries.
    /// </summary>
    private static StackPanel CreateMenuHeader(string iconKey, string text)
    {
        var header = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10
        };
        header.Children.Add(new PathIcon
        {
            Data = FindIcon(iconKey),
            Width = 16,
            Height = 16,
            VerticalAlignment = VerticalAlignment.Center
        });
        header.Children.Add(new TextBlock
        {
            Text = text,
            VerticalAlignment = VerticalAlignment.Center
        });
        return header;
    }

    /// <summary>
    /// Builds a toolbar button's face: a dimmed 14-pixel icon followed by the label 10 pixels to
    /// its right.
    /// </summary>
    private static StackPanel CreateToolBarContent(string iconKey, string text)
    {
        var content = new StackPanel
        {
            Orientation = Orientation.Horizontal
        };
        content.Children.Add(new PathIcon
        {
            Data = FindIcon(iconKey),
            Opacity = 0.7,
            Width = 14,
            Height = 14,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        });
        content.Children.Add(new TextBlock
        {
            Text = text,
            Margin = new Thickness(10, 0, 0, 0),
            Opacity = 0.9
        });
        return content;
    }

    private static StackPanel CreateToolTipContent(string title, string description)
    {
        var tip = new StackPanel
        {
            Spacing = 10
        };
        tip.Children.Add(new TextBlock { Text = title, FontSize = 14 });
        tip.Children.Add(new TextBlock { Text = description, FontSize = 11 });
        return tip;
    }

    /// <summary>
    /// A half-pixel-wide, 25-pixel-tall bar whose colour is bound to a theme brush, so it changes
    /// along with the theme.
    /// </summary>
    private static Panel CreateToolBarSeparator()
    {
        var separator = new Panel
        {
            Width = 0.5,
            Height = 25,
            Margin = new Thickness(5, 0, 5, 0)
        };
        separator.Bind(Panel.BackgroundProperty, new DynamicResourceExtension("SystemControlForegroundBaseMediumLowBrush"));
        return separator;
    }

    /// <summary>
    /// Returns null when there is no current application, the key is not found, or the resource is
    /// not a Geometry. The icon is then left without data.
    /// </summary>
    private static Geometry? FindIcon(string key)
    {
        return Application.Current?.FindResource(key) as Geometry;
    }

    /// <summary>
    /// Returns null under the same conditions as FindIcon, and the binding is then created without
    /// a converter.
    /// </summary>
    private static IValueConverter? FindConverter(string key)
    {
        return Application.Current?.FindResource(key) as IValueConverter;
    }

    /// <summary>
    /// Opens an image from the application's embedded Assets/Images folder and creates a new Bitmap
    /// on every call. AssetLoader.Open throws when the asset is missing, which would stop the view
    /// from being built.
    /// </summary>
    private static Bitmap LoadImage(string fileName)
    {
        using var stream = AssetLoader.Open(new Uri("avares://NordeLix IMAP Backup Tool/Assets/Images/" + fileName));
        return new Bitmap(stream);
    }
}
