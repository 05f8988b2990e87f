// Stands in for Microsoft.Practices.EnterpriseLibrary.Logging.Configuration.RollingFlatFileTraceListenerData
// of Enterprise Library: a listener writing to a rolling flat file, with the file's name.
using System.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    public class RollingFlatFileTraceListenerData : TraceListenerData
    {
        [ConfigurationProperty("fileName", DefaultValue = "rolling.log")]
        public string FileName
        {
            get { return (string)base["fileName"]; }
            set { base["fileName"] = value; }
        }
    }
}
