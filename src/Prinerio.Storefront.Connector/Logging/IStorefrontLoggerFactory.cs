/*
 * The two log4net loggers: progress messages and the profiling report.
 */
using log4net;

namespace Prinerio.Storefront.Connector.Logging
{
    public interface IStorefrontLoggerFactory
    {
        ILog ProgressLog { get; }

        ILog ProfilingReportLog { get; }
    }
}
