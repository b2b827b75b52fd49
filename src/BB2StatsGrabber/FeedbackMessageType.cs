/*
 * Kinds of feedback message: a plain one, an error or a success.
 */
namespace BB2StatsGrabber
{
    public enum FeedbackMessageType
    {
        Default,
        Error,
        Success
    }
}
