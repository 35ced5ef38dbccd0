// Stand-in for Enterprise Library 5 types that LoggerLib names in fields that nothing uses.
namespace Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.Logging
{
    public class LoggingExceptionHandler
    {
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Database
{
    public class FormattedDatabaseTraceListener
    {
    }
}
