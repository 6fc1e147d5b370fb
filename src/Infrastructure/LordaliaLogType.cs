/*
 * Enumerates the log types; the example program reads them by name with Enum.Parse.
 */
namespace Infrastructure.Common.Enums
{
    public enum LordaliaLogType
    {
        Guest_API,
        Share_API
    }
}
