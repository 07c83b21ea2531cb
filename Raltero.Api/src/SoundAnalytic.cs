/*
 * Records sound being switched on or off as an application Sound event whose verb is On or Off,
 * tagged with an origin.
 */
namespace Raltero.Api 
{
    using Raltero.Utils;

    public class SoundAnalytic : AnalyticEvent
    {
        /// <summary>
        /// Protected, so instances come only from SoundOn and SoundOff, or from a subclass.
        /// </summary>
        protected SoundAnalytic(bool isEnabled)
            : base(AnalyticEventClass.Application, ApplicationEventTypes.Sound, isEnabled ? AnalyticEventVerb.On : AnalyticEventVerb.Off)
        {
            IGameService gameService = RalteroApplication.Instance.GameService;
            string origin = DefaultOrigin;
            // The origin is the active game's id when a game is running; otherwise DefaultOrigin
            // is stored.
            if (gameService != null && gameService.ActiveGame != null) origin = gameService.ActiveGame.GameId;
            Origin = origin;
        }

        public static SoundAnalytic SoundOn()
        {
            return new SoundAnalytic(true);
        }

        public static SoundAnalytic SoundOff()
        {
            return new SoundAnalytic(false);
        }

        public string Origin
        {
            // Falls back to DefaultOrigin if the origin key is absent from the event data.
            get { return GetData<string>(OriginKey, DefaultOrigin); }
            private set { this[OriginKey] = value; }
        }

        private const string DefaultOrigin = "Dashboard/UserProfile";
        private const string OriginKey = "origin";
    }
}
