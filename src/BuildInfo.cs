/// <summary>
/// Holds a label that, one frame after start, survives scene loads and shows a version stamp only
/// in dev mode; otherwise the object hides itself.
/// </summary>
public class BuildInfo : UnityEngine.MonoBehaviour {
    [UnityEngine.SerializeField]
    private TMPro.TextMeshPro shortLabel;

    private string shortStamp {
        get {
            // A branch name containing "Release" adds "RC"; any other branch leaves a trailing
            // space after the date.
            return string.Format("v{0} rev{1} {2} {3}",
                AppInfo.CLIENT_VERSION,
                AppInfo.BuildManifest.Revision,
                AppInfo.BuildManifest.BuildDate,
                AppInfo.BuildManifest.Branch.Contains("Release") ? "RC" : string.Empty);
        }
    }

    private System.Collections.IEnumerator Start() {
        yield return null;
        UnityEngine.Object.DontDestroyOnLoad(gameObject);
        if (AppInfo.DevMode) {
            shortLabel.text = shortStamp;
            gameObject.SetActive(true);
        } else {
            gameObject.SetActive(false);
        }
    }
}
