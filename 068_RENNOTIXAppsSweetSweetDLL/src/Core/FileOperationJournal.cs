namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
    public class FileOperationJournal
    {
    }
}
