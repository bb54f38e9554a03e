/*
 * Base class for concrete stores. It holds the options, the caller's preprocessor list and access
 * to the placeholder image, and declares the store jobs as abstract methods for subclasses to fill
 * in. The options stay private, so subclasses reach the placeholder only through
 * UnavailableImageAsync.
 */
namespace Talrenia.Attachments.Common.Helpers
{
    /// <summary>The base of the attachment stores: their options, preprocessors and placeholder image.</summary>
    public abstract class AbstractAttachments<TKey> where TKey : struct, IEquatable<TKey>
    {
        readonly AbstractAttachmentsOptions options;

        protected AbstractAttachments(AbstractAttachmentsOptions options)
        {
            this.options = options;
        }

        /// <summary>The caller's preprocessors, in the order they run on an upload.</summary>
        public List<IAttachmentPreprocessor> Preprocessors { get; } = new();

        public abstract string AttachmentLocation { get; }
        public abstract Task<UploadResult<TKey>> CopyAsync(TKey IDAttachmentSource, string DestinationFileName, string DestinationSubdirectory);
        public abstract Task DeleteAsync(TKey IDAttachment);
        public abstract Task<byte[]> DownloadAsync(TKey IDAttachment, bool ShowPlaceholder);
        public abstract Task<Stream> DownloadStreamingAsync(TKey IDAttachment, bool ShowPlaceholder);
        public abstract Task<UploadResult<TKey>> UploadAsync(byte[] data, string FileName, string Subdirectory, CancellationToken cancellationToken = default);
        public abstract Task<UploadResult<TKey>> UploadAsync(Stream stream, string FileName, string Subdirectory, CancellationToken cancellationToken = default);

        /// <summary>
        /// Reads the file again on each call, with nothing cached; a missing file at
        /// UnavailableImagePath fails only here, when a placeholder is first asked for.
        /// </summary>
        protected Task<byte[]> UnavailableImageAsync() => File.ReadAllBytesAsync(options.UnavailableImagePath);
    }
}
