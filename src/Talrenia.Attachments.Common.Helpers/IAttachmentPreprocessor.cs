namespace Talrenia.Attachments.Common.Helpers
{
    /// <summary>Converts the files it takes before they are stored.</summary>
    public interface IAttachmentPreprocessor
    {
        string OriginalFileName { set; get; }
        string NewFileName { get; }
        bool HandleFile();
        byte[] Convert(byte[] data);
    }
}
