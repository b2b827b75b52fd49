using System;

namespace BB2StatsGrabber
{
    /// <summary>
    /// Where the leagues and games report what they do; the main window's view model.
    /// </summary>
    public interface IFeedbackHandler
    {
        void SetError(string msg, Exception e = null);
        void SetStatus(string msg);
        void SetSuccess(string msg);
        void SetWait(bool wait = true);
        void ForceLeagueRefresh();
        void LeagueUpdated();
    }
}
