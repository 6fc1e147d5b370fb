using System;

namespace AzurePortal
{
    public static class HostedServices
    {
        public enum ConnType
        {
            DEV_MODE
        }

        // Returns the environment variable named after the connection type, or null when unset.
        public static String GetEnvironmentVariable(ConnType pType)
        {
            return Environment.GetEnvironmentVariable(pType.ToString());
        }
    }
}
