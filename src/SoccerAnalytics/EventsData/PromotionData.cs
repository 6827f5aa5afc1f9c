/*
 * Declares an empty event-data class with no fields or behaviour.
 */
namespace SoccerAnalytics.EventsData
{
    public class PromotionData
    {
    }
}
