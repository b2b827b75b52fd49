/*
 * Availability states of a replay's game; Unknown is the default value.
 */
namespace BB2StatsGrabber
{
    public enum ReplayFileItemStatus
    {
        Unknown,
        Available,
        NotAvailable,
        Pending
    }
}
