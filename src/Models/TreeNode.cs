using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using EvroFen.ViewModels;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace EvroFen.Models;

public partial class TreeNode : ViewModelBase
{
    // Nested child nodes
    public ObservableCollection<TreeNode> Nodes { get; set; }

    // The icon (icon or logo) is stored with a key.
    [JsonIgnore]
    public StreamGeometry Icon { get; set; }
    public string IconName { get; set; } = "FolderRegular";
    // Common properties.
    public string Name { get; set; }
    public int Count { get; set; }
    public string EntryIdString { get; set; }
    [ObservableProperty]
    public bool isChecked;
    public bool IsIconVisible { get; set; }
    public bool IsCountVisible { get; set; }
    public string Text { get; set; }
    public string File { get; set; }

    public TreeNode()
    {
        Text = "";
        Name = "";
        EntryIdString = "";
        Nodes = new ObservableCollection<TreeNode>();
    }

    // Constructor with icon and count display options
    public TreeNode(string name, string iconName = "FolderRegular", bool isIconVisible = true, bool isCountVisible = true)
    {
        Name = name;
        File = name;
        EntryIdString = "";     // Default empty EntryId (can be changed later)
        Count = 0;              // Default count is 0
        Nodes = new ObservableCollection<TreeNode>(); // Initialize empty children

        IconName = iconName;
        IsIconVisible = isIconVisible;
        IsCountVisible = isCountVisible;

        // Fetch the icon based on the key
        if (Application.Current!.TryFindResource(iconName, out var resource))
        {
            Icon = (StreamGeometry)resource;
        }
    }
    public TreeNode(string name, string file, string entryIdString, int count,string iconName = "FolderRegular", bool isIconVisible = true, bool isCountVisible = true)
    {
        Name = name;
        File = file;
        EntryIdString = entryIdString;
        Count = count;
        Nodes = new ObservableCollection<TreeNode>();

        IconName = iconName;
        IsIconVisible = isIconVisible;
        IsCountVisible = isCountVisible;

        // Fetch the icon based on the key
        if (Application.Current!.TryFindResource(iconName, out var resource))
        {
            Icon = (StreamGeometry)resource;
        }
    }
    partial void OnIsCheckedChanged(bool value)
    {
        foreach (var node in this.Nodes)
        {
            node.IsChecked = value;
        }
    }

}
