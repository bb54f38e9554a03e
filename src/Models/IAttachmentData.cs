/*
 * Describes the row holding an attachment's bytes, linked to its attachment by AttachmentID and by
 * navigation, with nullable add and change audit fields.
 */
using Talrenia.Attachments.Common.Models;

namespace Talrenia.Attachments.Storage.Sql.Models
{
    public interface IAttachmentData<TKey> where TKey : struct, IEquatable<TKey>
    {
        System.DateTime? AddDate { set; get; }
        string AddUser { set; get; }
        IAttachment<TKey> Attachment { set; get; }
        TKey AttachmentID { set; get; }
        byte[] BinaryData { set; get; }
        System.DateTime? ChangeDate { set; get; }
        string ChangeUser { set; get; }
    }
}
