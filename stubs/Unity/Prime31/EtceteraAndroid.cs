// Stand-in for prime31's Etcetera Android plugin (global EtceteraAndroid): there is no store page or web view here,
// so the requests are only logged.
using UnityEngine;

public static class EtceteraAndroid
{
    public static void openReviewPageInPlayStore(bool openInBrowser)
    {
        Debug.Log("EtceteraAndroid: open the Play Store review page");
    }

    public static void showWebView(string url)
    {
        Debug.Log("EtceteraAndroid: show web view " + url);
    }
}
