// Stand-in for the Fyber ads SDK (FyberPlugin): every request is answered with an ad that can be shown
// and closed; a rewarded video reports completion (and its virtual currency), unless a test has the player
// close it before the end. What was asked is recorded.
using System;
using System.Collections.Generic;

namespace FyberPlugin
{
    public enum AdFormat
    {
        OFFER_WALL,
        REWARDED_VIDEO,
        INTERSTITIAL,
        BANNER
    }

    public enum AdStatus
    {
        OK,
        Error
    }

    public class RequestError
    {
        public string Description { get; private set; }

        public RequestError(string description)
        {
            Description = description;
        }

        public override string ToString()
        {
            return Description;
        }
    }

    public class VirtualCurrencyResponse
    {
        public bool IsDefault { get; set; }
    }

    public class VirtualCurrencyErrorResponse
    {
    }

    public class AdResult
    {
        public AdFormat AdFormat { get; private set; }
        public AdStatus Status { get; private set; }
        public string Message { get; private set; }

        public AdResult(AdFormat format, AdStatus status, string message)
        {
            AdFormat = format;
            Status = status;
            Message = message;
        }

        public override string ToString()
        {
            return AdFormat + " " + Status + " " + Message;
        }
    }

    /// <summary>
    /// An ad ready to show. Start shows it: it starts, and closes at once, watched to the end unless
    /// Fyber.VideosWatchedToEnd is off.
    /// </summary>
    public class Ad
    {
        private readonly VirtualCurrencyRequester _currency;
        private bool _started;

        public AdFormat AdFormat { get; private set; }

        internal Ad(AdFormat format, VirtualCurrencyRequester currency)
        {
            AdFormat = format;
            _currency = currency;
        }

        public void Start()
        {
            if (_started)
            {
                FyberCallback.FireRequestFail(new RequestError("Ad already shown"));
                return;
            }
            _started = true;
            Fyber.ShownAds.Add(AdFormat);
            FyberCallback.FireAdStarted(this);
            if (AdFormat == AdFormat.REWARDED_VIDEO && !Fyber.VideosWatchedToEnd)
            {
                FyberCallback.FireAdFinished(new AdResult(AdFormat, AdStatus.OK, "CLOSE_ABORTED"));
            }
            else if (AdFormat == AdFormat.REWARDED_VIDEO)
            {
                FyberCallback.FireAdFinished(new AdResult(AdFormat, AdStatus.OK, "CLOSE_FINISHED"));
                if (_currency != null)
                {
                    _currency.Deliver();
                }
            }
            else
            {
                FyberCallback.FireAdFinished(new AdResult(AdFormat, AdStatus.OK, "CLOSE"));
            }
        }

        public override string ToString()
        {
            return "Ad " + AdFormat;
        }
    }

    public static class FyberCallback
    {
        public static event Action<string> NativeError;
        public static event Action<VirtualCurrencyResponse> VirtualCurrencySuccess;
        public static event Action<VirtualCurrencyErrorResponse> VirtualCurrencyError;
        public static event Action<Ad> AdAvailable;
        public static event Action<AdFormat> AdNotAvailable;
        public static event Action<RequestError> RequestFail;
        public static event Action<Ad> AdStarted;
        public static event Action<AdResult> AdFinished;

        internal static void FireCurrency(VirtualCurrencyResponse response) { Raise(VirtualCurrencySuccess, response); }
        internal static void FireAdAvailable(Ad ad) { Raise(AdAvailable, ad); }
        internal static void FireAdNotAvailable(AdFormat format) { Raise(AdNotAvailable, format); }
        internal static void FireRequestFail(RequestError error) { Raise(RequestFail, error); }
        internal static void FireAdStarted(Ad ad) { Raise(AdStarted, ad); }
        internal static void FireAdFinished(AdResult result) { Raise(AdFinished, result); }

        /// <summary>
        /// The SDK calls the game back from its own message loop: a failing handler is logged and
        /// does not reach the game code that asked.
        /// </summary>
        private static void Raise<T>(Action<T> handlers, T value)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (Action<T> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(value);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }
    }

    /// <summary>
    /// The SDK's start, and the record of what was asked of it.
    /// </summary>
    public class Fyber
    {
        /// <summary>Whether requests find an ad; a test may set it false to have none.</summary>
        public static bool AdsAvailable = true;
        /// <summary>Whether the player watches a rewarded video to the end; a test may set it false to skip.</summary>
        public static bool VideosWatchedToEnd = true;
        public static readonly List<AdFormat> Requests = new List<AdFormat>();
        public static readonly List<AdFormat> ShownAds = new List<AdFormat>();
        public static bool Started { get; private set; }

        private Fyber()
        {
        }

        /// <summary>
        /// The app ID is ignored here, while the SDK starts under it.
        /// </summary>
        public static Fyber With(string appId)
        {
            return new Fyber();
        }

        /// <summary>
        /// The token is dropped; in the SDK it signs the virtual currency requests.
        /// </summary>
        public Fyber WithSecurityToken(string token)
        {
            return this;
        }

        public Fyber WithManualPrecaching()
        {
            return this;
        }

        public void Start()
        {
            Started = true;
        }

        public static void Reset()
        {
            AdsAvailable = true;
            VideosWatchedToEnd = true;
            Requests.Clear();
            ShownAds.Clear();
            Started = false;
        }

        /// <summary>
        /// The answer comes at once, with its events raised inside Request before it returns,
        /// whereas the SDK answers later through its own callbacks, so here a handler must already
        /// be subscribed when Request is called.
        /// </summary>
        internal static void Answer(AdFormat format, VirtualCurrencyRequester currency)
        {
            Requests.Add(format);
            if (!Started)
            {
                FyberCallback.FireRequestFail(new RequestError("Fyber SDK not started"));
            }
            else if (!AdsAvailable)
            {
                FyberCallback.FireAdNotAvailable(format);
            }
            else
            {
                FyberCallback.FireAdAvailable(new Ad(format, currency));
            }
        }
    }

    public class VirtualCurrencyRequester
    {
        private string _currencyId;

        public static VirtualCurrencyRequester Create()
        {
            return new VirtualCurrencyRequester();
        }

        public VirtualCurrencyRequester ForCurrencyId(string currencyId)
        {
            _currencyId = currencyId;
            return this;
        }

        /// <summary>
        /// The flag is ignored, so no reward notification is ever shown, unlike the SDK, which
        /// shows one when the flag is true.
        /// </summary>
        public VirtualCurrencyRequester NotifyUserOnReward(bool notify)
        {
            return this;
        }

        internal void Deliver()
        {
            FyberCallback.FireCurrency(new VirtualCurrencyResponse
            {
                IsDefault = _currencyId == null
            });
        }
    }

    public class RewardedVideoRequester
    {
        private VirtualCurrencyRequester _currency;

        public static RewardedVideoRequester Create()
        {
            return new RewardedVideoRequester();
        }

        public RewardedVideoRequester WithVirtualCurrencyRequester(VirtualCurrencyRequester currency)
        {
            _currency = currency;
            return this;
        }

        public void Request()
        {
            Fyber.Answer(AdFormat.REWARDED_VIDEO, _currency);
        }
    }

    public class InterstitialRequester
    {
        public static InterstitialRequester Create()
        {
            return new InterstitialRequester();
        }

        public void Request()
        {
            Fyber.Answer(AdFormat.INTERSTITIAL, null);
        }
    }

    public static class IntegrationAnalyzer
    {
        /// <summary>
        /// The SDK opens its integration test suite on the device; this stub only writes a log
        /// line.
        /// </summary>
        public static void ShowTestSuite()
        {
            UnityEngine.Debug.Log("Fyber test suite requested");
        }
    }
}
