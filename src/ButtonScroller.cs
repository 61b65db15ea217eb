/*
 * Builds a horizontal carousel of buttons on a ScrollRect. Initialize records a pose (position,
 * scale, alpha, text alpha) for each entry in Buttons and drops the ones named "TempButton". It
 * then sizes the content to one snap step per real button. OnScroll maps the content offset onto
 * those poses, so each button moves between neighbouring recorded slots. After a drag ends, Update
 * waits for the scroll to slow and then tweens the content to the nearest step.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using LanviMex.Utils;
using UI = UnityEngine.UI;

public class ButtonScroller : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
	public Transform ButtonsContainer;
	public UI.Button[] Buttons;

	private float proxyItemWidth;
	private List<Vector3> buttonPositions;
	private List<Vector3> buttonScales;
	private List<float> buttonAlphas;
	private List<float> buttonTextAlphas;
	private List<UI.Button> buttons;
	private UI.ScrollRect scrollRect;
	private bool needsToSnap;
	private bool isDragging;
	
	public void Initialize()
	{
		// The root RectTransform width drives all sizes. The container is offset by 30% of it, and
		// one snap step is 25% of it.
		float snapWidth = ButtonsContainer.root.GetComponent<RectTransform>().sizeDelta.x;
		ButtonsContainer.GetComponent<RectTransform>().anchoredPosition = new Vector3(snapWidth * 0.30f, 0, 0);
		
		proxyItemWidth = snapWidth * 0.25f;
		
		buttonPositions = new List<Vector3>();
		buttonScales = new List<Vector3>();
		buttonAlphas = new List<float>();
		buttonTextAlphas = new List<float>();
		buttons = new List<UI.Button>();
		
		for (int buttonIndex = 0; buttonIndex < Buttons.Length; buttonIndex++)
		{
			buttonPositions.Add(Buttons[buttonIndex].GetComponent<RectTransform>().anchoredPosition);
			buttonScales.Add(Buttons[buttonIndex].transform.localScale);
			buttonAlphas.Add(Buttons[buttonIndex].GetComponent<CanvasGroup>().alpha);
			buttonTextAlphas.Add(Buttons[buttonIndex].transform.Find("TextDisplay").GetComponent<CanvasGroup>().alpha);
			// Poses are recorded for every entry, placeholders included. Only real buttons are
			// kept, so the pose lists stay longer than the buttons list.
			if (Buttons[buttonIndex].name != "TempButton")
			{
				buttons.Add(Buttons[buttonIndex]);
			}
			else
			{
				Buttons[buttonIndex].transform.SetParent(null);
				Destroy(Buttons[buttonIndex].gameObject);
			}
		}
		
		scrollRect = GetComponent<UI.ScrollRect>();
		
		// Scrolling spans one step per extra button. With a width of 800 the step is 200, so 4
		// buttons give 200*3 + 800 = 1400.
		float contentWidth = (proxyItemWidth * (buttons.Count - 1)) + snapWidth;
		GetComponent<UI.ScrollRect>().content.sizeDelta = new Vector2(contentWidth, 0);
		
		needsToSnap = false;
		isDragging = false;
		
		OnScroll();
	}
	
	private void Update()
	{
		if (needsToSnap)
		{
			// Snapping waits until horizontal speed falls below 100. Inertia is then switched off
			// so the ScrollRect does not fight the tween, and the completion handler turns it back
			// on.
			if (Mathf.Abs(scrollRect.velocity.x) < 100)
			{
				scrollRect.inertia = false;
				needsToSnap = false;
				
				float curContentPosX = scrollRect.content.anchoredPosition.x;
				// Rounds to the nearest step. With x = -330 and a step of 200, -1.65 rounds to -2,
				// giving -400.
				float desiredContentPosX = proxyItemWidth * Mathf.RoundToInt((curContentPosX / proxyItemWidth));
				
				var posTween = new GoTween(scrollRect.content, 0.25f,
	                new GoTweenConfig()
	                        .vector2Prop("anchoredPosition", new Vector2(desiredContentPosX, 0))
	                        .setEaseType(GoEaseType.QuadInOut));
				posTween.setOnCompleteHandler(
					delegate(AbstractGoTween a)
				{
					scrollRect.inertia = true;
				});
				Go.addTween(posTween);
			}
		}
	}
	
	public void OnBeginDrag(PointerEventData data)
	{
		// A new drag cancels any running snap tween and restores inertia.
		Go.killAllTweensWithTarget(scrollRect.content);
		scrollRect.inertia = true;
		needsToSnap = false;
		isDragging = true;
	}
	
	public void OnEndDrag(PointerEventData data)
	{
		needsToSnap = true;
		isDragging = false;
	}
	
	public void OnScroll()
	{
		float curContentPosX = scrollRect.content.anchoredPosition.x;
		// Splits the offset into whole steps and a fraction in [0, 1). For x = -330 and a step of
		// 200, floor(-1.65) = -2, so the displacement is 2. The fraction is then (-330 + 400) /
		// 200 = 0.35.
		int curSnapDisplacement = -Mathf.FloorToInt(curContentPosX / proxyItemWidth);
		float curContentPosXInSnapSpace = (curContentPosX + curSnapDisplacement * proxyItemWidth) / proxyItemWidth;
		
		for (int buttonIndex = 0; buttonIndex < buttons.Count; buttonIndex++)
		{
			// Each button blends between two adjacent recorded slots. For button 0 with
			// displacement 2, that is slot 0 toward slot 1 at 35%. Indices are clamped to [0,
			// count+1], so Buttons must hold at least two more entries than real buttons.
			int startIndex = Mathf.Max(0, Mathf.Min(buttons.Count + 1, buttonIndex - curSnapDisplacement + 2));
			int endIndex = Mathf.Max(0, Mathf.Min(buttons.Count + 1, buttonIndex - curSnapDisplacement + 3));
			Vector3 prevPos = buttonPositions[startIndex];
			Vector3 nextPos = buttonPositions[endIndex];
			Vector3 deltaPos = (nextPos - prevPos) * curContentPosXInSnapSpace;
			buttons[buttonIndex].GetComponent<RectTransform>().anchoredPosition = prevPos + deltaPos;
			
			Vector3 prevScale = buttonScales[startIndex];
			Vector3 nextScale = buttonScales[endIndex];
			Vector3 deltaScale = (nextScale - prevScale) * curContentPosXInSnapSpace;
			buttons[buttonIndex].transform.localScale = prevScale + deltaScale;
			
			float prevAlpha = buttonAlphas[startIndex];
			float nextAlpha = buttonAlphas[endIndex];
			float deltaAlpha = (nextAlpha - prevAlpha) * curContentPosXInSnapSpace;
			buttons[buttonIndex].GetComponent<CanvasGroup>().alpha = prevAlpha + deltaAlpha;
			
			float prevTextAlpha = buttonTextAlphas[startIndex];
			float nextTextAlpha = buttonTextAlphas[endIndex];
			float deltaTextAlpha = (nextTextAlpha - prevTextAlpha) * curContentPosXInSnapSpace;
			buttons[buttonIndex].transform.Find("TextDisplay").GetComponent<CanvasGroup>().alpha = prevTextAlpha + deltaTextAlpha;
			
			if (isDragging)
			{
				buttons[buttonIndex].interactable = false;
			}
			else
			{
				// The button counts as being at whichever slot it is nearer to. Only buttons near
				// slots 2 to 4 can be pressed, and none can while dragging.
				int closestButtonIndex = curContentPosXInSnapSpace < 0.5f ? startIndex : endIndex;
				bool buttonInBounds = closestButtonIndex > 1 && closestButtonIndex < 5;
				buttons[buttonIndex].interactable = buttonInBounds ? true : false;
			}
		}
	}
}
