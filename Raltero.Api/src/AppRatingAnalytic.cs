namespace Raltero.Api
{
    /// <summary>
    /// An analytic event tat forms a view event of an app rating event on a device. This event will be fired
    /// when a user pushes Yes/No/Maybe later.
    /// </summary>
    public class AppRatingAnalytic : AnalyticEvent
    {
        public AppRatingAnalytic(AppRatingAction appRatingAction) : base(AnalyticEventClass.Application,
            ApplicationEventTypes.AppRating, AnalyticEventVerb.Complete)
        {
            // Stored boxed as the enum, so GetData<AppRatingAction> can unbox it directly.
            RatingAction = appRatingAction;
        }

        /// <summary>
        /// Gets the rating action.
        /// </summary>
        /// <value>The rating action.</value>
        public AppRatingAction RatingAction
        {
            get
            {
                // MaybeLater is returned only if the key is missing.
                return GetData<AppRatingAction>("appRatingAction", AppRatingAction.MaybeLater);
            }
            private set
            {
                this["appRatingAction"] = value;
            }
        }
    }
}
