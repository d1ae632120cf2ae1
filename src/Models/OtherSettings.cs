/*
 * Split options as fields; the toolkit generates change-notifying properties IsSplit, Threshold,
 * SplitSize and SplitUnit.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace EvroFen.Models
{
    public partial class OtherSettings : ObservableObject
    {
        [ObservableProperty]
        bool isSplit;
        [ObservableProperty]
        int threshold;
        [ObservableProperty]
        int splitSize;
        [ObservableProperty]
        string splitUnit;
    }
}
