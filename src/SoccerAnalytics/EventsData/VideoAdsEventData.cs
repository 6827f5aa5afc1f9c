/*
 * Tracks one video-ad offer: its placement, whether a video was requested, the result, and the
 * player's hard and soft currency balances. OnVideoAdsPopupShown resets the state and snapshots
 * the wallet. OnVideoRequested marks the request and takes a fresh snapshot, and OnVideoResult
 * records the outcome.
 */
using SoccerAnalytics.EventsData;

namespace SoccerAnalytics.EventsData
{
    public class VideoAdsEventData
    {
        #region Enums

        public enum VideoResult
        {
            Success,
            Skipped,
            NotAvailable,
            NotProposable
        }

        #endregion

        #region Properties

        public SoccerVideoAds.Placement Placement { get; private set; }
        public bool VideoWasRequested { get; private set; }
        public ulong WalletHardCurrency { get; private set; }
        public ulong WalletSoftCurrency { get; private set; }
        public VideoResult Result { get; private set; }

        #endregion

        #region Constructors

        public VideoAdsEventData()
        {
            Clear();
        }

        #endregion

        public void OnVideoAdsPopupShown(SoccerVideoAds.Placement placement)
        {
            Clear();
            Placement = placement;
            WalletHardCurrency = PlayerData.Instance.userData.hardCurrency;
            WalletSoftCurrency = PlayerData.Instance.userData.softCurrency;
        }

        /// <summary>
        /// Private, so only the constructor or a newly shown popup resets state. Result falls back
        /// to Success, so an offer that never reports a result reads as Success.
        /// </summary>
        void Clear()
        {
            Placement = SoccerVideoAds.Placement.None;
            VideoWasRequested = false;
            WalletHardCurrency = 0UL;
            WalletSoftCurrency = 0UL;
            Result = VideoResult.Success;
        }

        public void OnVideoRequested()
        {
            VideoWasRequested = true;
            WalletHardCurrency = PlayerData.Instance.userData.hardCurrency;
            WalletSoftCurrency = PlayerData.Instance.userData.softCurrency;
        }

        /// <summary>
        /// Also marks the video as requested, so a recorded result implies a request even when
        /// OnVideoRequested was not called.
        /// </summary>
        public void OnVideoResult(VideoResult result)
        {
            VideoWasRequested = true;
            Result = result;
        }
    }
}
