/*
 * Event kinds; TrackEvent sends the member's name as the event name.
 */
namespace syberia.Helpers
{
    public enum AnalyticType
    {
        Error
    }
}
