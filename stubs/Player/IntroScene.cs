// Stand-in for the content of the game's IntroScreen scene (not written; src has no controller for it:
// the tutorial's actions drive the intro). Like every screen, it tells the game it is ready once the
// screen is set up, so that the tutorial's "sceneOpen IntroScreen" trigger starts the intro; leaving it
// for another screen marks the intro viewed (PlayerPrefs "intro_viewed", read by Startup).
using UnityEngine;

namespace Player
{
    public sealed class IntroScene : MonoBehaviour
    {
        void Start()
        {
            Messenger.AddListener("SCREEN_INITIALIZED", OnScreenInitialized);
            Messenger.AddListener("SCREEN_NAVIGATING_AWAY", OnNavigatingAway);
        }

        void OnDestroy()
        {
            Messenger.RemoveListener("SCREEN_INITIALIZED", OnScreenInitialized);
            Messenger.RemoveListener("SCREEN_NAVIGATING_AWAY", OnNavigatingAway);
        }

        void OnScreenInitialized()
        {
            Messenger.Broadcast("SCENE_READY");
        }

        void OnNavigatingAway()
        {
            PlayerPrefs.SetInt("intro_viewed", 1);
        }
    }
}
