/*
 * Two staging-tool activities, each running one staging migration service call inside HandleError.
 */
using Prinerio.Storefront.Connector.Tooling;

namespace Prinerio.Storefront.Connector.Epi.Features.StorefrontTool.Services
{
    public partial class StagingTool
    {
        private ActivityResult EmptyTables(string customData)
        {
            // The wrapped call returns null, so what the activity reports comes from HandleError.
            return HandleError(() =>
            {
                _stagingMigrationService.EmptyTables();
                return null;
            });
        }

        private ActivityResult ClearProcessedTables(string customData)
        {
            return HandleError(() =>
            {
                _stagingMigrationService.ClearProcessedTables();
                return null;
            });
        }
    }
}
