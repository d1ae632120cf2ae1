/*
 * Presents one email message to the UI, built from an Aspose MAPI message, from an IMAP summary,
 * or from fixed sample data. Several display values are computed on each read from the stored
 * fields rather than stored themselves. The Body and BodyHtml setters raise notifications for the
 * computed values that depend on them, so bound views refresh when either is set. The factories
 * differ mainly in how they pick the avatar color and in how much of the message they fill.
 */
using Avalonia.Media;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Mapi;
using CommunityToolkit.Mvvm.ComponentModel;
using EvroFen.Helpers;
using EvroFen.ViewModels;
using System.Collections.ObjectModel;
using System.Text;

namespace EvroFen.Models
{

    public class MessageInfo : ViewModelBase
    {        
        public required string SenderName { get; set; }
        public required string SenderEmail { get; set; }
        /// <summary>
        /// With no sender name only the address shows; otherwise SenderName N and SenderEmail E
        /// give "N &lt;E&gt;".
        /// </summary>
        public string DisplayFrom => string.IsNullOrEmpty(SenderName) ? SenderEmail : $"{SenderName} <{SenderEmail}>";
        public required string DisplayTo { get; set; }
        public required string Subject { get; set; }
        public required string UniqueId { get; set; }

        private string _body;
        public string Body 
        { 
            get => _body; 
            set
            {
                // TrimmedBody and DisplayBody are computed from Body, so they are announced here
                // too; both notifications fire on every set, even when SetProperty found the value
                // unchanged.
                SetProperty(ref _body, value);
                OnPropertyChanged(nameof(TrimmedBody));
                OnPropertyChanged(nameof(DisplayBody));
            }
        }

        private string _bodyHtml;
        public string BodyHtml 
        { 
            get => _bodyHtml; 
            set
            {
                // Only DisplayBody reads BodyHtml, so that is the one extra notification needed.
                SetProperty(ref _bodyHtml, value);
                OnPropertyChanged(nameof(DisplayBody));
            }
        }

        public string TrimmedBody
        {
            get
            {
                if (string.IsNullOrEmpty(Body))
                    return string.Empty;
                // Line breaks are removed, not replaced by spaces, so "Hi\r\nTom" becomes "HiTom";
                // CRLF pairs go first, then lone LFs, and a lone CR stays in the text.
                return Body.Replace("\r\n", "").Replace("\n", "");
            }
        }

        public string DisplayBody
        {
            get
            {
                // HTML wins whenever it is non-empty; plain Body is the fallback, and when both
                // are null or empty the result is an empty string.
                if (!string.IsNullOrEmpty(BodyHtml))
                    return BodyHtml;
                return !string.IsNullOrEmpty(Body) ? Body : string.Empty;
            }
        }

        private bool _hasAttachment;
        /// <summary>
        /// HasAttachment notifies on change through SetProperty, while IsRead below is a plain
        /// auto-property that raises no notification.
        /// </summary>
        public required bool HasAttachment { get => _hasAttachment; set => SetProperty(ref _hasAttachment, value); }
        public required bool IsRead { get; set; }
        private SolidColorBrush _randomColor;
        public SolidColorBrush RandomColor { get => _randomColor; set => SetProperty(ref _randomColor, value); }
        public DateTime DateTime { get; set; }

        /// <summary>
        /// Computed from SenderName alone, so an empty name gives empty initials even when
        /// SenderEmail is set.
        /// </summary>
        public string Initials => GetInitials(SenderName);
        /// <summary>
        /// Date and Time format with the current culture: for example, 8 April 2023 at 10:30 gives
        /// "8 Apr 2023" and, in an English culture, "10:30 AM".
        /// </summary>
        public string Date => DateTime.ToString("d MMM yyyy");
        public string Time => DateTime.ToString("h:mm tt");

        /// <summary>
        /// Takes the uppercased first letter of each space-separated word, skips the empty pieces
        /// left by repeated spaces, and keeps at most two letters: "mary ann lee" gives "MAL",
        /// which is cut to "MA". Null or empty input returns an empty string, and only the space
        /// character splits words.
        /// </summary>
        public static string GetInitials(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
                return string.Empty;

            StringBuilder initials = new StringBuilder();
            foreach (var name in fullName.Split(' '))
            {
                if (!string.IsNullOrEmpty(name))
                {
                    initials.Append(char.ToUpperInvariant(name[0]));
                }
            }
            var result = initials.ToString();

            return result.Length > 2 ? result.Substring(0, 2) : result;
        }

        /// <summary>
        /// Maps a MAPI message with defaults: an empty subject becomes "(no subject)", a null body
        /// becomes empty, only non-inline attachments count toward HasAttachment, and IsRead tests
        /// the read flag bit. The color comes from ColorHelper, which is given no sender data.
        /// </summary>
        public static MessageInfo FromMapiMessage(MapiMessage mapiMessage, string entryId)
        {
            return new MessageInfo
            {
                SenderName = mapiMessage.SenderName,
                SenderEmail = mapiMessage.SenderEmailAddress,
                DisplayTo = mapiMessage.DisplayTo,
                Subject = string.IsNullOrEmpty(mapiMessage.Subject) ? "(no subject)" : mapiMessage.Subject,
                UniqueId = entryId,
                Body = mapiMessage.Body ?? "",
                BodyHtml = mapiMessage.BodyHtml,
                DateTime = mapiMessage.DeliveryTime,
                RandomColor = ColorHelper.GetRandomColor(),
                HasAttachment = mapiMessage.Attachments.Any(a => !a.IsInline),
                IsRead = (mapiMessage.Flags & MapiMessageFlags.MSGFLAG_READ) == MapiMessageFlags.MSGFLAG_READ
            };
        }

        /// <summary>
        /// Same mapping as FromMapiMessage except for the color, which the mapper picks from the
        /// sender address. Nothing is awaited, so the method runs synchronously and returns an
        /// already finished task.
        /// </summary>
        public static async Task<MessageInfo> FromMapiMessageAsync(MapiMessage mapiMessage, string entryId, EmailColorMapper colorMapper)
        {
            return new MessageInfo
            {
                SenderName = mapiMessage.SenderName,
                SenderEmail = mapiMessage.SenderEmailAddress,
                DisplayTo = mapiMessage.DisplayTo,
                Subject = string.IsNullOrEmpty(mapiMessage.Subject) ? "(no subject)" : mapiMessage.Subject,
                UniqueId = entryId,
                Body = mapiMessage.Body ?? "",
                BodyHtml = mapiMessage.BodyHtml,
                DateTime = mapiMessage.DeliveryTime,
                RandomColor = colorMapper.GetColorForEmail(mapiMessage.SenderEmailAddress),
                HasAttachment = mapiMessage.Attachments.Any(a => !a.IsInline),
                IsRead = (mapiMessage.Flags & MapiMessageFlags.MSGFLAG_READ) == MapiMessageFlags.MSGFLAG_READ
            };
        }
        /// <summary>
        /// Builds a message from an IMAP summary without its content: Body and BodyHtml are empty
        /// and HasAttachment is false, so DisplayBody returns empty. Missing sender parts become
        /// empty strings, the name falls back to the address, and DisplayTo keeps only the first
        /// recipient's address, or is empty when there are none. Like the MAPI async variant, it
        /// awaits nothing.
        /// </summary>
        public static async Task<MessageInfo> FromImapMessageInfoAsync(ImapMessageInfo imapMessage, EmailColorMapper colorMapper)
        {
            var senderEmail = imapMessage != null && imapMessage.Sender != null && imapMessage.Sender.Address != null ? imapMessage.Sender.Address : "";
            var senderName = imapMessage != null && imapMessage.Sender != null && imapMessage.Sender.DisplayName != null ? imapMessage.Sender.DisplayName : "";

            return new MessageInfo
            {
                SenderName = !string.IsNullOrEmpty(senderName) ? senderName : senderEmail,
                SenderEmail = senderEmail,
                DisplayTo = imapMessage.To.Count > 0 ? imapMessage.To[0].Address : "",
                Subject = string.IsNullOrEmpty(imapMessage.Subject) ? "(no subject)" : imapMessage.Subject,
                UniqueId = imapMessage.UniqueId,
                Body = "",
                BodyHtml = "",
                DateTime = imapMessage.Date,
                RandomColor = colorMapper.GetColorForEmail(senderEmail),
                HasAttachment = false,
                IsRead = imapMessage.IsRead
            };
        }
        /// <summary>
        /// Returns a new collection of three fixed sample messages on each call, with colors taken
        /// from ColorHelper.
        /// </summary>
        public static ObservableCollection<MessageInfo> GenerateDummyData()
        {
            var dummyData = new ObservableCollection<MessageInfo>
            {
                new MessageInfo
                {
                    SenderName = "John Doe",
                    SenderEmail = "john.doe@example.com",
                    DisplayTo = "Jane Smith",
                    Subject = "Meeting Agenda",
                    UniqueId = "entryId",
                    Body = "Dear Jane,\\r\\n\\r\\nPlease find the agenda for our upcoming meeting:\\r\\n\\r\\n1. Project Update\\r\\n2. Budget Review\\r\\n3. New Initiatives\\r\\n\\r\\nBest regards,\\r\\nJohn",
                    BodyHtml = "<p>Dear Jane,</p><p>Please find the agenda for our upcoming meeting:</p><ol><li>Project Update</li><li>Budget Review</li><li>New Initiatives</li></ol><p>Best regards,<br>John</p>",
                    DateTime = new DateTime(2023, 4, 8, 10, 30, 0),
                    RandomColor = ColorHelper.GetRandomColor(),
                    HasAttachment = false,
                    IsRead = false
                },
                new MessageInfo
                {
                    SenderName = "Sarah Wilson",
                    SenderEmail = "sarah.Wilson@example.com",
                    DisplayTo = "Tom Hanks",
                    Subject = "Urgent Request",
                    UniqueId = "entryId",
                    Body = "Hi Tom,\\r\\n\\r\\nI need your assistance with a critical task. Please let me know if you're available to discuss this further.\\r\\n\\r\\nThank you,\\r\\nSarah",
                    BodyHtml = "<p>Hi Tom,</p><p>I need your assistance with a critical task. Please let me know if you're available to discuss this further.</p><p>Thank you,<br>Sarah</p>",
                    DateTime = new DateTime(2023, 4, 7, 15, 45, 0),
                    RandomColor = ColorHelper.GetRandomColor(),
                    HasAttachment = false,
                    IsRead = true
                },
                new MessageInfo
                {
                    SenderName = "Michael Johnson",
                    SenderEmail = "michael.johnson@example.com",
                    DisplayTo = "Emily Davis",
                    Subject = "Quarterly Report",
                    UniqueId = "entryId",
                    Body = "Dear Emily,\\r\\n\\r\\nPlease find the attached quarterly report for your review. Let me know if you have any questions.\\r\\n\\r\\nBest regards,\\r\\nMichael",
                    BodyHtml = "<p>Dear Emily,</p><p>Please find the attached quarterly report for your review. Let me know if you have any questions.</p><p>Best regards,<br>Michael</p>",
                    DateTime = new DateTime(2023, 4, 6, 13, 20, 0),
                    RandomColor = ColorHelper.GetRandomColor(),
                    HasAttachment = false,
                    IsRead = false
                }
            };

            return dummyData;
        }
    }
}
