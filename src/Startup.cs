/*
 * Boot scene controller: shows a logo, then a progress bar with rotating loading messages while
 * the managers initialize, then routes to the first screen. Awake wires OnManagerProgress and
 * starts StartRoutine. StartRoutine waits for AbstractManagers.IsReady, keeps the managers object
 * across scene loads and downloads asset bundles. It then picks the combat, transition, intro,
 * resume-battle or home screen and may start a Google Play Games login. RestartGame tears the
 * managers down and reloads the BootLoader scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using LanviMex.Utils;
using DorvaDex;
using _MessengerCallbacks;

[AddComponentMenu("Tyrant/Bootloader/Startup")]
public class Startup : MonoBehaviour {
    public Managers GlobalManagers;
    public TMPro.TextMeshPro LoadingText;
    public SpriteRenderer FoxLogo;

    public tk2dUIProgressBar ProgressBar;

    /// <summary>
    /// Each key pairs by index with the text at the same position in LoadingMessages, so both
    /// arrays must keep the same length and order.
    /// </summary>
    private string[] LoadingMessageKeys = new string[] {
			"Messages/Loading Text 1",
			"Messages/Loading Text 2",
			"Messages/Loading Text 3",
			"Messages/Loading Text 4",
			"Messages/Loading Text 5",
			"Messages/Loading Text 6",
			"Messages/Loading Text 7",
			"Messages/Loading Text 8",
			"Messages/Loading Text 9",
			"Messages/Loading Text 10",
			"Messages/Loading Text 11",
			"Messages/Loading Text 12",
			"Messages/Loading Text 13",
			"Messages/Loading Text 14",
			"Messages/Loading Text 15",
			"Messages/Loading Text 16",
			"Messages/Loading Text 17",
			"Messages/Loading Text 18",
			"Messages/Loading Text 19"
                        }; 
    private string[] LoadingMessages = new string[] {	"Hiding an alien",
			"Carrying out a top secret CIA mission",
			"Swimming circles in a fishbowl",
			"Mowing a lawn",
			"Writing great burger puns",
			"Writing romantic friend fiction",
			"Uhhhhhhhhhhhhhhhhhhhh",
			"ALL GLORY TO THE HYPNOTOAD!",
			"Good news everyone! We're loading!",
			"Woop Woop Woop!",
			"Refilling propane tanks",
			"That boy ain't right",
			"Letting Ladybird out",
			"Who's leg do I need to hump to get the game started?",
			"Giggity",
			"Heading to the Clam",
			"You know what grinds my gears? Loading!",
			"Good morning USA!",
			"Trying on wigs"
                        };

    void Awake() {
        Messenger<int>.AddListener(BaseMessageConstants.INIT_PROGRESS, OnManagerProgress);
        FoxLogo.gameObject.SetActive(true);
        StartCoroutine(StartRoutine());
        Input.multiTouchEnabled = false;
    }

    private void OnDestroy() {
        Messenger<int>.RemoveListener(BaseMessageConstants.INIT_PROGRESS, OnManagerProgress);
    }

    /// <summary>
    /// Takes a value from 0 to 100: 45 sets the bar to 0.45 and the label to 45%.
    /// </summary>
    void OnManagerProgress(int progressPercentage) {
        ProgressBar.Percent = progressPercentage / 100f;
        ProgressBar.progressText.text = progressPercentage + "%";
    }

    private IEnumerator StartRoutine() {
        // Falls back to English when the localization data has no language named after the system
        // language.
        if (!I2.Loc.LocalizationManager.HasLanguage(Application.systemLanguage.ToString())) {
            I2.Loc.LocalizationManager.CurrentLanguage = "English";
        }

        // Hide the progress bar during the first second
        ProgressBar.gameObject.SetActive(false);

        yield return(new WaitForSeconds(1f));

        // Turn off the logo and show the progress bar
        FoxLogo.gameObject.SetActive(false);
        ProgressBar.gameObject.SetActive(true);

        // Started without yielding, so the message loop runs alongside the rest of this routine.
        StartCoroutine(ShowLoadingMessages());

        yield return(new WaitForSeconds(1.5f));

        while (!DorvaDex.AbstractManagers.IsReady) {
            yield return null;
        }

        // Keep the GameObject that contains all of the managers across scene loads
        DontDestroyOnLoad(GlobalManagers.gameObject);

        yield return Managers.Assets.PromptAndDownloadBundles();

        // Both the combat debug cheat and the forced transition end the routine, skipping the
        // intro checks and the Google Play Games steps.
        if (CheatUtil.CombatDebugEnabled) {
            Managers.Screen.NavigateTo(TScreen.Combat);
            yield break;
        }

        if (Managers.App.FORCE_TRANSITION) {
            Managers.Screen.NavigateTo(TScreen.Transition);
            yield break;
        }

        // A missing intro_viewed key reads as 0, so a fresh install sees the intro unless
        // TutorialSetting is 1 or ShowIntro is off.
        bool goToIntro = PlayerPrefs.GetInt("intro_viewed", 0) == 0 &&
                Managers.Player.TutorialSetting != 1 &&
                Managers.Player.ConfigData.ShowIntro;

        if (goToIntro) {
            Managers.Screen.NavigateTo(TScreen.Intro, true);
        }
        else if (!string.IsNullOrEmpty(Managers.Combat.PrevBattleJSON)) {
            // Reached only when the intro is skipped and PrevBattleJSON holds a saved battle; the
            // popup is shown instead of navigating Home.
            Popup popup = Managers.Popup.Load<ResumeBattlePopup>();
            popup.Init().Show();
        }
        else {
            Managers.Screen.NavigateTo(TScreen.Home);
        }

        // GPG Startup logic
        if(AppInfo.IsUsingGooglePlayGames) {
            Debug.Log("GPG initialization...");

            // GPGStartup is 0 on first run, so login is tried and 1 is stored; OnAuthCB stores 2
            // on success. A later startup with 1 skips login, while 0 or 2 tries again.
            int gpgStartup = PlayerPrefs.GetInt("GPGStartup", 0);

            GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
            GooglePlayGames.PlayGamesPlatform.Activate();

            // ensure we run login stuff only once
            if(gpgStartup != 1) {
                // The platform is still activated under this build flag, but the routine ends
                // before login.
                if(AppInfo.IsAmazonBuild) {
                    yield break;
                }

                Debug.Log("GPG attempting to login");
                PlayerPrefs.SetInt("GPGStartup", 1);
                Social.localUser.Authenticate(OnAuthCB);
            }
        }
    }

    /// <summary>
    /// Starts the text 1.1 units low, then loops without end. Each cycle picks a random message,
    /// slides it up 1.1 in 0.2 s, holds it for 2 s, and slides it back down in 0.2 s.
    /// </summary>
    private IEnumerator ShowLoadingMessages() {
        LoadingText.transform.position += new Vector3(0, -1.1f);
        GoTweenConfig tweenInConfig = new GoTweenConfig().position(new Vector3(0, 1.1f), true).setEaseType(GoEaseType.QuadInOut);
        GoTweenConfig tweenOutConfig = new GoTweenConfig().position(new Vector3(0, -1.1f), true).setEaseType(GoEaseType.QuadInOut);

        while (true) {
            // Integer Random.Range excludes the upper bound, so the index spans 0 to Length - 1
            // and is also used for LoadingMessageKeys.
            int randomNum = Random.Range(0, LoadingMessages.Length);
            LoadingText.text = LocalizationUtil.getLocalizedString(LoadingMessageKeys[randomNum], LoadingMessages[randomNum]);

            GoTween tweenIn = new GoTween(LoadingText.transform, 0.2f, tweenInConfig);
            Go.addTween(tweenIn);

            yield return tweenIn.waitForCompletion();
            yield return new WaitForSeconds(2);

            GoTween tweenOut = new GoTween(LoadingText.transform, 0.2f, tweenOutConfig);
            Go.addTween(tweenOut);

            yield return tweenOut.waitForCompletion();
        }
    }

    private void OnAuthCB(bool result) {
        Debug.Log("GPG Got Login Response: " + result + " - ID " + Social.localUser.id);

        if (result) {
            PlayerPrefs.SetInt("GPGStartup", 2);
        }
    }

    /// <summary>
    /// Static, so it needs no Startup instance. If no object tagged Managers exists, the error is
    /// logged and the sprite cleanup and BootLoader load still run.
    /// </summary>
    public static void RestartGame() {
        Go.killAllTweens();

#pragma warning disable CS0618
        GameObject managerObject = GameObject.FindGameObjectWithTag("Managers");
#pragma warning restore CS0618

        if (managerObject == null) {
            Debug.LogError("Managers object not found");
        }
        else {
            Managers m = managerObject.GetComponent<Managers>();
            // Popups go first, so that no queued show or timed hide runs on the torn-down managers.
            Managers.Popup.unloadAllPopups();
            m.DestroyAllManagers();
        }

#pragma warning disable CS0618
        tk2dBaseSprite[] sprites = GameObject.FindObjectsOfType<tk2dBaseSprite>();
#pragma warning restore CS0618

        // Deactivates each active tk2d sprite whose Collection is null; inactive sprites and those
        // with a collection are left alone.
        foreach (tk2dBaseSprite sprite in sprites) {
            if (sprite.gameObject.activeSelf && sprite.Collection == null) {
                sprite.gameObject.SetActive(false);
            }
        }

        SceneManager.LoadScene("BootLoader");
    }
}
