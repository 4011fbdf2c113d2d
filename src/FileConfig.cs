/*
 * Holds the log file path and minimum level chosen by WriteToFile, which has already substituted a
 * default path when none was given. AddFileLogger reads both values.
 */
namespace CTI.Utilities.Log
{
    public class FileConfig
    {
        private string ruta = string.Empty;

        private LogEventLevel minimunLevel;

        public FileConfig(string ruta, LogEventLevel minimunLevel = LogEventLevel.Verbose)
        {
            this.ruta = ruta;
            this.minimunLevel = minimunLevel;
        }

        public string Ruta
        {
            get { return ruta; }
        }

        public LogEventLevel MinimunLevel
        {
            get
            {
                return minimunLevel;
            }
        }
    }
}
