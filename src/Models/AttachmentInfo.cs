/*
 * Holds the name, item id and extension of an Aspose MAPI attachment as plain strings, filled by
 * FromMapiAttachment.
 */
using Aspose.Email.Mapi;

namespace EvroFen.Models
{
    public class AttachmentInfo
    {
        public required string DisplayName { get; set; }
        public required string FileName { get; set; }
        public required string ItemId { get; set; }
        public required string Extension { get; set; }

        /// <summary>
        /// DisplayName and FileName both take the attachment's FileName, so the two start out
        /// equal.
        /// </summary>
        public static AttachmentInfo FromMapiAttachment(MapiAttachment mapiAttachment)
        {
            return new AttachmentInfo
            {
                DisplayName = mapiAttachment.FileName,
                FileName = mapiAttachment.FileName,
                ItemId = mapiAttachment.ItemId,
                Extension = mapiAttachment.Extension,
            };
        }
    }
}
