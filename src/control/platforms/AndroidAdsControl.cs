/*
 * Shows a rewarded video through the ad network and pays out only when its callback reports the ad
 * as watched. A city reward is doubled and added to cash; a resume reward adds the warp earnings
 * again and doubles the resume panel's amount. Either way the game then saves.
 */
using meldenex.data.location;
using meldenex.ui.panels;

namespace meldenex.control.platforms
{
    public enum AdRewardType
    {
        MetropolisReward,
        ResumePlay
    }

    /// <summary>
    /// Rewarded video ads. A watched ad pays the reward shown in the panel that offered it once
    /// more.
    /// </summary>
    public class AndroidAdsControl
    {
        /// <summary>
        /// The single shared instance.
        /// </summary>
        public static readonly AndroidAdsControl ads = new AndroidAdsControl();

        public bool AdAvailable => Advertising.AdNetwork.IsReady();

        public void ShowAd(AdRewardType type)
        {
            Advertising.AdNetwork.Show(watched =>
            {
                if (watched) Reward(type);
            });
        }

        void Reward(AdRewardType type)
        {
            GameControl game = GameControl.game;
            Map current = game.map;
            switch (type)
            {
                case AdRewardType.MetropolisReward:
                    UICityReward cityReward = game.uiGame.cityReward;
                    // DoubleEarned runs before earned is read, so the amount added is the value
                    // after doubling.
                    cityReward.DoubleEarned();
                    current.AddCash(cityReward.earned);
                    break;
                case AdRewardType.ResumePlay:
                    current.AddCash(game.warp.earnedCash, true);
                    game.uiGame.resume.DoubleAmount();
                    break;
            }
            game.Save();
        }
    }
}
