namespace CTI.Utilities.Log
{
    /// <summary>
    /// The library's own levels, from the lowest to the highest; LoggerConfiguration maps each one
    /// onto Serilog's level of the same name, and app settings parse them by name.
    /// </summary>
    public enum LogEventLevel
    {
        Verbose, Debug, Information, Warning, Error, Fatal
    }
}
