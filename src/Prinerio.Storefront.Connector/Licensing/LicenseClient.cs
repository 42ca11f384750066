/*
 * Checks the licence before a run with one synchronous HTTP POST. Missing configuration, network
 * or parse failures and refusals all surface as a LicenseException.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Prinerio.Storefront.Connector.Licensing
{
    // Asks the licence server named by appSetting Storefront:LicenseServerUrl whether the site's hostnames are licensed:
    // POST ["host", ...] as JSON, answer {"licensed": bool, "message": "..."}. Anything but licensed: true throws.
    internal static class LicenseClient
    {
        public const string ServerUrlKey = "Storefront:LicenseServerUrl";

        public static void EnsureLicensed(IEnumerable<string> hostnames)
        {
            var url = ConfigurationManager.AppSettings[ServerUrlKey];
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new LicenseException($"The appSetting {ServerUrlKey} names no licence server; nothing runs unlicensed.");
            }

            // Materialized once, so the request body and the error messages name the same hosts.
            var hosts = hostnames.ToArray();
            var names = string.Join(", ", hosts);
            bool licensed;
            string message;
            try
            {
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // WebClient throws on an error status. That exception, like any parse failure,
                    // is wrapped by the catch below.
                    var answer = JObject.Parse(client.UploadString(url, JsonConvert.SerializeObject(hosts)));
                    // A missing or null licensed field gives null, which is not equal to true, so
                    // it counts as refused.
                    licensed = (bool?)answer["licensed"] == true;
                    message = (string)answer["message"];
                }
            }
            catch (Exception e)
            {
                // The refusal check sits after the try, so its LicenseException is not wrapped a
                // second time.
                throw new LicenseException($"The licence server {url} could not be asked about {names}: {e.Message}", e);
            }

            if (!licensed)
            {
                throw new LicenseException($"The licence server {url} refused {names}: {message}");
            }
        }
    }
}
