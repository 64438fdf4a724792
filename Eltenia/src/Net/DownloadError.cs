/*
 * Names four kinds of download failure as plain enum values.
 */
namespace Eltenia.Net
{
    public enum DownloadError
    {
        Redirecter,
        Timeout,
        InvalidFile,
        Aborted
    }
}
