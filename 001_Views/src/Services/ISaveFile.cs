/*
 * Contract for writing bytes under a file name and extension, and for getting a local path from a
 * file name.
 */
namespace SELDERIA.Services
{
    public interface ISaveFile
    {
        string saveFile(byte[] bytes, string FileName, string FileExtension);
        string GetLocalFilePath(string FileName);
    }
}
