/*
 * Metadata of one attachment, keyed by TKey; entity classes implement it so that stores read and
 * write rows through this interface.
 */
namespace Talrenia.Attachments.Common.Models
{
    /// <summary>The metadata of one attachment.</summary>
    public interface IAttachment<TKey> where TKey : struct, IEquatable<TKey>
    {
        TKey IDAttachment { set; get; }
        string FileName { set; get; }
        string Description { set; get; }
        string AttachmentTypeCode { set; get; }
        string Directory { set; get; }
        string FileType { set; get; }
        string SHA256 { set; get; }
        string AttachmentLocation { set; get; }
    }
}
