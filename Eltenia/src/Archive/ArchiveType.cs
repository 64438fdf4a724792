/*
 * Names the five archive formats handled plus Unknown for unrecognised input.
 */
namespace Eltenia.Archive
{
    public enum ArchiveType
    {
        Zip,
        SevenZip,
        Rar,
        Tar,
        Gzip,
        Unknown
    }
}
