namespace CTI.Utilities.Log
{
    /// <summary>
    /// Marks a logger that LoggerConfiguration can hand back from CreateLogger.
    /// </summary>
    public interface ISerilogLogger
    {
    }
}
