// Stand-in for the ads plugin: an interstitial is "loaded" by LoadInterstitial and "shown" by
// ShowInterstitial, which counts it in InterstitialsShown and prints it; the banner view MTAdView
// shows no ad. No ad service is reached.
using Microsoft.Maui.Controls;

namespace Plugin.MauiMTAdmob
{
    public class MTAdmobImplementation
    {
        private string loaded_interstitial;

        public int InterstitialsShown { get; private set; }

        public void LoadInterstitial(string adUnitId)
        {
            loaded_interstitial = adUnitId;
        }

        public bool IsInterstitialLoaded()
        {
            return loaded_interstitial != null;
        }

        public void ShowInterstitial()
        {
            if (loaded_interstitial == null)
                return;
            InterstitialsShown++;
            Console.WriteLine($"[ads] interstitial {loaded_interstitial} shown");
            loaded_interstitial = null;
        }
    }

    public static class CrossMauiMTAdmob
    {
        public static MTAdmobImplementation Current { get; } = new MTAdmobImplementation();
    }
}

namespace Plugin.MauiMTAdmob.Extra
{
    public enum BannerSize
    {
        SmartBanner
    }
}

namespace Plugin.MauiMTAdmob.Controls
{
    /// <summary>
    /// The banner view: holds its ad unit id and size and shows nothing.
    /// </summary>
    public class MTAdView : ContentView
    {
        public string AdsId { get; set; }
        public Plugin.MauiMTAdmob.Extra.BannerSize AdSize { get; set; }
    }
}
