/*
 * Derives a server name for an Azure App Service instance from the WEBSITE_OWNER_NAME and
 * REGION_NAME environment variables, read through the injected IEnvironmentWrap. Any exception is
 * logged as a warning and yields null, and so does an owner value in an unexpected shape.
 */
using Telrario.Common.Logs;
using Telrario.Common.Wrappers;
using System;
using NLog;

namespace Telrario.Common.Platform
{
    public class AzureAppServerNameProvider : IAzureAppServerNameProvider
    {
        private static ILogger Logger = NLogManager.CreateLogger("AzureAppServerNameProvider");

        private readonly IEnvironmentWrap _environment;

        public AzureAppServerNameProvider(IEnvironmentWrap environment)
        {
            _environment = environment;
        }

        public string GetServerName()
        {
            try
            {
                var resourceGroupInfo = _environment.GetEnvironmentVariable("WEBSITE_OWNER_NAME");
                var regionName = _environment.GetEnvironmentVariable("REGION_NAME");
                return BuildServerName(resourceGroupInfo, regionName);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Error building server name for Azure App Service from environment variables.");
            }

            return null;
        }

        // Format is subscriptionGuid + orgNameAndRegionInfo.
        // From examples seen, orgNameAndRegionInfo format is resourceGroup - orgName - region-webspace - Linux.
        private static string BuildServerName(string resourceGroupInfo, string regionName)
        {
            if (string.IsNullOrEmpty(resourceGroupInfo))
            {
                return null;
            }

            var splitGroup = resourceGroupInfo.Split('+');

            // Exactly one '+' is needed; none or several yields null.
            if (splitGroup.Length != 2)
            {
                return null;
            }

            // The first part is our subscription, we ignore it.
            resourceGroupInfo = splitGroup[1].Replace("webspace", string.Empty);
            var orgPos = resourceGroupInfo.IndexOf("-", StringComparison.Ordinal);

            // Rejects a missing dash (-1), a leading dash (0) and a one-character organisation
            // name (1).
            if (orgPos <= 1)
            {
                return null;
            }

            var orgName = resourceGroupInfo.Substring(0, orgPos);

            if (string.IsNullOrEmpty(regionName))
            {
                // Only the first dash splits the text, so later dashes stay in the fallback
                // region.
                regionName = resourceGroupInfo.Substring(orgPos + 1);
            }

            // For example, "sub+rg-westeuropewebspace" with no REGION_NAME: "webspace" is removed
            // and orgName is "rg". The region falls back to "westeurope", giving "rg -
            // westeurope".
            return orgName + " - " + regionName;
        }
    }
}
