/*
 * HtmlHelper extensions for the visualizer views, used to name staging types and format byte
 * sizes.
 */
using System.Web.Mvc;
using Prinerio.Storefront.Connector.Common.Staging;

namespace Prinerio.Storefront.Connector.Epi.Features.StorefrontVisualizer
{
    public static class StorefrontHtmlHelpers
    {
        private static readonly string[] Sizes = { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

        public static string GetDocumentTypeNameForStagingType(this HtmlHelper source, int stagingType)
        {
            // A number with no StagingType member renders as its plain digits.
            return System.Enum.IsDefined(typeof(StagingType), stagingType) 
                ? ((StagingType) stagingType).ToString() 
                : stagingType.ToString();
        }

        public static string ToBinarySizeString(this HtmlHelper source, long value)
        {
            double newSize = value;
            var count = 0;

            // Divides by 1000 per step, not 1024, and stops below 1000 or at YB. For example, 1500
            // gives "1.50 KB" and 999 gives "999 B", since plain bytes get no decimals. The number
            // is formatted with the current culture.
            while (count < Sizes.Length - 1)
            {
                if (newSize < 1000)
                {
                    break;
                }

                newSize = newSize / 1000;
                count++;
            }

            return count != 0
                ? string.Format("{0:0.00} {1}", newSize, Sizes[count])
                : string.Format("{0:0} {1}", newSize, Sizes[count]);
        }
    }
}
