/*
 * Records a player's spin bet setup as a game event with the Start verb. Raw counts are stored
 * together with ratios derived from them: lines used against the maximum, bet against the maximum
 * bet, and total bet against the token balance.
 */
namespace Raltero.Api 
{
    using Raltero.Utils;

    public class UserSpinConfigurationAnalytic : GameAnalytic
    {
        public UserSpinConfigurationAnalytic(
            string gameId,
            int activePaylines, int maxPaylines,
            long betPerLine, long maxBetPerLine,
            long userTokenBalance)
            : base(gameId, GameEventTypes.UserSpinConfig, AnalyticEventVerb.Start)
        {
            // The positive checks keep both payline and bet divisors nonzero; a balance of zero is
            // allowed and handled below.
            Validation.CheckPositive(activePaylines, "activePaylines");
            Validation.CheckPositive(maxPaylines, "maxPaylines");
            Validation.CheckPositive(betPerLine, "betPerLine");
            Validation.CheckPositive(maxBetPerLine, "maxBetPerLine");
            Validation.CheckNotNegative(userTokenBalance, "userTokenBalance");

            ActivePaylines = activePaylines;
            // Example: 15 of 25 paylines gives 0.6.
            PaylineRatio = (float)activePaylines / maxPaylines;
            BetPerLine = betPerLine;
            // Example: a bet of 50 per line against a maximum of 200 gives 0.25.
            BetPerLineRatio = (float) BetPerLine / maxBetPerLine;
            // The int times long product is a long, so 15 lines at 50 gives 750.
            TotalBet = ActivePaylines * BetPerLine;
            // Example: a total of 750 against a balance of 3000 gives 0.25; an empty balance is
            // recorded as PositiveInfinity.
            if (userTokenBalance > 0) UserBetRatio = (float) TotalBet / userTokenBalance;
            else UserBetRatio = float.PositiveInfinity;
        }

        public int ActivePaylines
        {
            get { return GetData<int>(ActivePaylinesKey, 1); }
            private set { this[ActivePaylinesKey] = value; }
        }

        public float PaylineRatio 
        {
            get { return GetData<float>(PaylineRatioKey, 1.0f); }
            private set { this[PaylineRatioKey] = value; }
        }

        public long TotalBet
        {
            get { return GetData<long>(TotalBetKey, 0); }
            private set { this[TotalBetKey] = value; }
        }

        public long BetPerLine
        {
            get { return GetData<long>(BetPerLineKey, 1); }
            private set { this[BetPerLineKey] = value; }
        }

        public float BetPerLineRatio
        {
            get { return GetData<float>(BetPerLineRatioKey, 1.0f); }
            private set { this[BetPerLineRatioKey] = value; }
        }

        public float UserBetRatio
        {
            get { return GetData<float>(UserBetRatioKey, 1.0f); }
            private set { this[UserBetRatioKey] = value; }
        }        

        private const string ActivePaylinesKey = "activePaylines";
        private const string PaylineRatioKey = "paylineRatio";
        private const string TotalBetKey = "totalBet";
        private const string BetPerLineKey = "betPerLine";
        private const string BetPerLineRatioKey = "betPerLineRatio";
        private const string UserBetRatioKey = "userBetRatio";
    }
}
