namespace Raltero.Api
{
    /// <summary>
    /// An analytics class to reprensent a close of a view.
    /// </summary>
    public class CloseViewAnalytic : ViewAnalytic
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.CloseViewAnalytic"/> class.
        /// </summary>
        /// <param name="viewEventId">View event identifier.</param>
        public CloseViewAnalytic(ViewEventId viewEventId) : base(viewEventId, AnalyticEventVerb.Close)
        {
        }
    }
}
