using UnityEngine;
using TMPro;
using LanviMex.Utils;

public class NewUpdatePopup : Popup
{
    public TextMeshPro Title;
    public TextMeshPro Message;

    public NewUpdatePopup Init()
    {
        base.Init();

        Title.text = LocalizationUtil.LocalizeUI("New Version!");
        Message.text = LocalizationUtil.LocalizeUI("A new update is available!  Please update now.");

        return this;
    }

    public void GetUpdate()
    {

#if UNITY_ANDROID
        EtceteraAndroid.showWebView("https://play.google.com/store/apps/details?id=" + Application.identifier);
#else
		Application.OpenURL("https://itunes.apple.com/us/app/card-babies/id1278534828?ls=1&mt=8");
#endif
    }
}
