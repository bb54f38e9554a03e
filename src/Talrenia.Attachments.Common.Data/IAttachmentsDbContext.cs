using Talrenia.Attachments.Common.Models;
using Talrenia.Common.EFCore;

namespace Talrenia.Attachments.Common.Data
{
    /// <summary>The context that holds the attachments' metadata.</summary>
    public interface IAttachmentsDbContext<TKey> where TKey : struct, IEquatable<TKey>
    {
        GenericDbSet<IAttachment<TKey>> Attachment { get; }
    }
}
