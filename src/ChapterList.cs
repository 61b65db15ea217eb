using System.Collections.Generic;
using LanviMex.Data;
using UnityEngine;
using UI = UnityEngine.UI;

/// <summary>
/// A sideways scrolling row of chapter thumbnails, one per campaign, with the selected chapter
/// highlighted. Locked chapters answer a tap with their own message.
/// </summary>
public class ChapterList : MonoBehaviour
{
    public UI.ScrollRect Scroller;
    public float ItemWidth = 220f;

    private List<CampaignThumbnail> _chapters = new List<CampaignThumbnail>();
    private int _selectedIndex;
    private System.Action<int> _OnAction;

    public int SelectedIndex
    {
        get { return _selectedIndex; }
        set
        {
            _selectedIndex = value;
            for (int i = 0; i < _chapters.Count; i++)
            {
                _chapters[i].IsHighlighted = (i == _selectedIndex);
            }
        }
    }

    /// <summary>
    /// Replaces the row. Thumbnails sit ItemWidth apart from the left edge of the content.
    /// </summary>
    public void SetChapters(List<Campaign> campaigns)
    {
        foreach (CampaignThumbnail chapter in _chapters)
        {
            Destroy(chapter.gameObject);
        }
        _chapters.Clear();

        RectTransform content = Scroller.content;
        for (int i = 0; i < campaigns.Count; i++)
        {
            CampaignThumbnail chapter = CampaignThumbnail.Instantiate(campaigns[i], i);
            chapter.transform.SetParent(content, false);
            chapter.GetComponent<RectTransform>().anchoredPosition = new Vector2(ItemWidth * (i + 0.5f), 0f);
            chapter.IsLocked = Managers.Mission.IsCampaignLocked(campaigns[i].ID);
            chapter.SetOnAction(OnAction);
            _chapters.Add(chapter);
        }
        content.sizeDelta = new Vector2(ItemWidth * campaigns.Count, content.sizeDelta.y);
    }

    /// <summary>
    /// Moves the row so the given chapter is at the left edge of the view.
    /// </summary>
    public void ScrollToChapter(int index)
    {
        RectTransform content = Scroller.content;
        content.anchoredPosition = new Vector2(-ItemWidth * index, content.anchoredPosition.y);
    }

    public void SetOnAction(System.Action<int> callback)
    {
        _OnAction = callback;
    }

    private void OnAction(int index)
    {
        SelectedIndex = index;
        if (_OnAction != null)
        {
            _OnAction(index);
        }
    }
}
