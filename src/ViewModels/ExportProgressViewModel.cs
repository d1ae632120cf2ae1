/*
 * Carries the settings and live state of one export run. The constructor copies the chosen
 * options, while the mail client, credentials, archive name and primary flag stay unset until
 * assigned afterwards. The generated observable properties expose progress, the current folder,
 * completion text and running or cancelled flags for binding.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using EvroFen.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EvroFen.ViewModels
{
    public partial class ExportProgressViewModel : ViewModelBase
    {
        public string ExportFormat { get; set; }
        public string NamingConvention { get; set; }
        public int BatchSize { get; set; }
        public string DestinationPath { get; set; }
        public bool IsDateFilterChecked { get; set; }
        public DateTimeOffset? StartDate { get; set; }
        public DateTimeOffset? EndDate { get; set; }
        public bool IsPrimaryChecked { get; set; }
        public string ArchiveName { get; set; }
        /// <summary>
        /// A public field that holds the same collection instance passed to the constructor, not a
        /// copy, so changes to the tree are seen here too.
        /// </summary>
        public ObservableCollection<TreeNode> Nodes;
        [ObservableProperty]
        public string currentFolderName;
        [ObservableProperty]
        private string exportCompleted;
        /// <summary>
        /// ProgressValue measured against ProgressMaximum gives the fraction done; both are long,
        /// so counts beyond the int range fit.
        /// </summary>
        [ObservableProperty]
        private long progressValue;
        [ObservableProperty]
        private long progressMaximum;
        [ObservableProperty]
        private bool isRunning;
        [ObservableProperty]
        private bool isCancelled;

        public Aspose.Email.Clients.Exchange.WebService.IEWSClient Client { get; set; }
        public List<Aspose.Email.MailMessage> Messages = new List<Aspose.Email.MailMessage>();

        public ExportProgressViewModel(ObservableCollection<TreeNode> nodes, string exportFormat, string destinationPath, int batchSize, bool isDateFilterChecked, DateTimeOffset? startDate, DateTimeOffset? endDate, string namingConvention)
        {
            Nodes = nodes;
            // A null or empty format falls back to "pst", so ExportFormat is never empty right
            // after construction.
            ExportFormat = !string.IsNullOrEmpty(exportFormat) ? exportFormat : "pst";
            DestinationPath = destinationPath;
            BatchSize = batchSize;
            IsDateFilterChecked = isDateFilterChecked;
            StartDate = startDate;
            EndDate = endDate;
            NamingConvention = namingConvention;
        }
        public string Username { get; set; }
        public string Server { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
    }
}
