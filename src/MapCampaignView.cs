using UnityEngine;
using LanviMex.Data;
using LanviMex.Utils;

/// <summary>
/// One campaign's island on the map with a node per mission. The map recycles a few of these, so
/// Initialize refits a view to another campaign.
/// </summary>
public class MapCampaignView : MonoBehaviour
{
    public tk2dSprite Island;
    public GameObject Lock;
    public MapNodeView[] Nodes;

    private bool _isLocked;

    public Campaign campaign { get; private set; }

    public int CampaignID { get { return (campaign != null) ? campaign.ID : 0; } }

    /// <summary>
    /// A locked island is greyed out under its lock.
    /// </summary>
    public bool IsLocked
    {
        get { return _isLocked; }
        set
        {
            _isLocked = value;
            Lock.SetActive(value);
            Lock.transform.localScale = Vector3.one;
            if (value)
            {
                ScreenUtil.SetGreyShader(Island.GetComponent<MeshRenderer>());
            }
            else
            {
                ScreenUtil.SetBlendShader(Island.GetComponent<MeshRenderer>());
            }
        }
    }

    /// <summary>
    /// Node j shows the campaign's mission j; nodes past the last mission are hidden.
    /// </summary>
    public void Initialize(Campaign c)
    {
        campaign = c;
        Initialize(c.TerrainImage, c.BundleID);
        for (int j = 0; j < Nodes.Length; j++)
        {
            Nodes[j].gameObject.SetActive(j < c.Missions.Count);
            if (j < c.Missions.Count)
            {
                Nodes[j].Init(c.Missions[j], c.ID, j == 0);
            }
        }
    }

    /// <summary>
    /// Only the island picture, as battles outside a campaign use it.
    /// </summary>
    public void Initialize(string terrainImage, int bundleID)
    {
        Managers.Sprite.LoadSprite(Island, terrainImage, bundleID);
    }

    public void HideNodes()
    {
        foreach (MapNodeView node in Nodes)
        {
            node.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The lock pops and shrinks away, then the island shows unlocked. The caller plays it.
    /// </summary>
    public GoTweenChain UnlockTween()
    {
        GoTweenChain chain = new GoTweenChain();
        chain.autoRemoveOnComplete = true;
        chain.append(new GoTween(Lock.transform, 0.15f, new GoTweenConfig().scale(1.2f).setEaseType(GoEaseType.QuadOut)));
        chain.append(new GoTween(Lock.transform, 0.2f, new GoTweenConfig().scale(0f).setEaseType(GoEaseType.BackIn)));
        chain.setOnCompleteHandler(a => {
            IsLocked = false;
        });
        return chain;
    }
}
