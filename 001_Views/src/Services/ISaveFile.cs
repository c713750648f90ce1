namespace SELDERIA.Services
{
    public interface ISaveFile
    {
        string saveFile(byte[] bytes, string FilaName, string FilaExtension);
        string GetLocalFilePath(string FileName);
    }
}
