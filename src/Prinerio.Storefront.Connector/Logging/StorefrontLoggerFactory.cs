/*
 * Resolves both log4net loggers by name once per instance in this assembly's logger repository.
 * Appenders configured there for Storefront.Progress and Storefront.ProfilingReport receive their
 * output.
 */
using log4net;

namespace Prinerio.Storefront.Connector.Logging
{
    public class StorefrontLoggerFactory : IStorefrontLoggerFactory
    {
        public const string ProgressLoggerName = "Storefront.Progress";
        public const string ProfilingReportLoggerName = "Storefront.ProfilingReport";

        public ILog ProgressLog { get; } = LogManager.GetLogger(typeof(StorefrontLoggerFactory).Assembly, ProgressLoggerName);

        public ILog ProfilingReportLog { get; } = LogManager.GetLogger(typeof(StorefrontLoggerFactory).Assembly, ProfilingReportLoggerName);
    }
}
