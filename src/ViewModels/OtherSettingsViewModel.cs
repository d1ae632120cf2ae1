/*
 * Holds defaults and choice lists for the other settings step. Each default thread, login and
 * retrieve value falls inside its matching choice list, and the constructor sets split defaults.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using EvroFen.Models;
using System.Collections.ObjectModel;

namespace EvroFen.ViewModels
{
    
    public partial class OtherSettingsViewModel : ObservableObject
    {
        /// <summary>
        /// Each field here generates a capitalized notifying property, such as MailboxThreadCount.
        /// </summary>
        [ObservableProperty] private int mailboxThreadCount = 6;
        [ObservableProperty] private int itemThreadCount = 5;
        [ObservableProperty] private int mailboxLoginAttempts = 5;
        [ObservableProperty] private int mailboxRetrieveAttempts = 6;
        [ObservableProperty] private int timeoutMinutes = 30;
        [ObservableProperty] private int failedItemThreshold = 100;

        public ObservableCollection<int> ThreadCounts { get; } = new() { 1, 2, 3, 4, 5, 6 };
        public ObservableCollection<int> ItemThreadCounts { get; } = new() { 1, 2, 3, 4, 5, 6 };
        public ObservableCollection<int> LoginAttempts { get; } = new() { 1, 2, 3, 4, 5 };
        public ObservableCollection<int> RetrieveAttempts { get; } = new() { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
        public ObservableCollection<string> SplitUnits { get; } = new() { "MB", "GB" };
        [ObservableProperty]private OtherSettings settings = new();

        public OtherSettingsViewModel()
        {
            // SplitUnit is set to "GB", one of the two SplitUnits choices, with SplitSize 1 and
            // Threshold 100.
            Settings.IsSplit = true;
            Settings.Threshold = 100;
            Settings.SplitSize = 1;
            Settings.SplitUnit = "GB";
        }
    }
}
