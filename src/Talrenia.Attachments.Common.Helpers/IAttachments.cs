/*
 * Contract of an attachment store, with the same members that AbstractAttachments declares
 * abstract. Attachments are addressed by TKey IDs; an upload or copy returns the new ID in an
 * UploadResult, and uploads take either a byte array or a stream.
 */
namespace Talrenia.Attachments.Common.Helpers
{
    /// <summary>The jobs of an attachment store.</summary>
    public interface IAttachments<TKey> where TKey : struct, IEquatable<TKey>
    {
        string AttachmentLocation { get; }
        Task<UploadResult<TKey>> CopyAsync(TKey IDAttachmentSource, string DestinationFileName, string DestinationSubdirectory);
        Task DeleteAsync(TKey IDAttachment);
        Task<byte[]> DownloadAsync(TKey IDAttachment, bool ShowPlaceholder);
        Task<Stream> DownloadStreamingAsync(TKey IDAttachment, bool ShowPlaceholder);
        Task<UploadResult<TKey>> UploadAsync(byte[] data, string FileName, string Subdirectory, CancellationToken cancellationToken = default);
        Task<UploadResult<TKey>> UploadAsync(Stream stream, string FileName, string Subdirectory, CancellationToken cancellationToken = default);
    }
}
