/*
 * Lists the five status values a wave file can be marked with.
 */
namespace G2RalbetroDataImportProcessing
{
    public enum WaveFileStatus
    {
        Add,
        Done,
        Error,
        Remove,
        Warning,
    }
}
