namespace Talrenia.Attachments.Common.Helpers
{
    /// <summary>The settings of an attachment store.</summary>
    public class AbstractAttachmentsOptions
    {
        /// <summary>The placeholder image for what can't be had; by default the blank one that the library ships.</summary>
        public string UnavailableImagePath { set; get; } = Path.Combine(AppContext.BaseDirectory, "unavailable.png");
    }
}
