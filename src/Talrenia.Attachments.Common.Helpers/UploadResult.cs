namespace Talrenia.Attachments.Common.Helpers
{
    /// <summary>What an upload or copy gives back.</summary>
    public class UploadResult<TKey> where TKey : struct, IEquatable<TKey>
    {
        public TKey IDAttachment { set; get; }
    }
}
