using System;

namespace Infrastructure.Common.Utilities
{
    public static class Methods
    {
        // Azure App Service sets WEBSITE_SITE_NAME for every process it hosts.
        public static Boolean IsAzureHosted()
        {
            return !String.IsNullOrEmpty(Environment.GetEnvironmentVariable("WEBSITE_SITE_NAME"));
        }

        // A development PC of the team is one whose DEV_PC variable is "1".
        public static Boolean IsLordaliaPC()
        {
            return Environment.GetEnvironmentVariable("DEV_PC") == "1";
        }
    }
}
