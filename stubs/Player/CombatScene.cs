// Stand-in for the content of the game's CombatScreen scene (not written): the board object carries the
// BoardView and its CombatAnimator, and the animator's Board is that view, as the scene wires them; the
// play slots (left, right and result card) are full card views; the two combo slots (LeftCardSlot and
// RightCardSlot) lie side by side; the play panel (PlayUI) starts hidden, as a play shows it; the
// auto-play toggle sends its taps to BoardSceneController.toggleAutoPilot. The hand lies below the board's
// two rows of cards (BoardView's layout: rows at y 1.65 and -1.35, cards at half scale), and the area that
// covers it (CardsInHandCollider, which the battlefield arm of combo play shows with the hand) starts
// hidden; the hand's container has a collider over the folded hand, which covers its cards while the
// game has it on; the battle's cards (Prefabs/Card) have a card's collider, as the drops onto them need.
using System;
using UnityEngine;

namespace Player
{
    public static class CombatScene
    {
        /// <summary>Puts BoardView and CombatAnimator on BoardSceneController.board, and card views on the play slots.</summary>
        public static void Build(Component controller)
        {
            var board = controller.GetType().GetField("board")?.GetValue(controller) as GameObject;
            Type viewType = SceneTable.GameType("BoardView"), animatorType = SceneTable.GameType("CombatAnimator");
            if (board == null || viewType == null || animatorType == null) return;
            Component view = board.AddComponent(viewType);
            Component animator = board.AddComponent(animatorType);
            animatorType.GetField("Board").SetValue(animator, view);
            EngineLoop.FillPlaceholders(view);
            EngineLoop.FillPlaceholders(animator);
            (viewType.GetField("PlayUI").GetValue(view) as GameObject)?.SetActive(false);
            ((GameObject)viewType.GetField("LeftCardSlot").GetValue(view)).transform.localPosition = new Vector3(-2.5f, 0f, 0f);
            ((GameObject)viewType.GetField("RightCardSlot").GetValue(view)).transform.localPosition = new Vector3(2.5f, 0f, 0f);
            var hand = (Transform)viewType.GetField("CardsInHandContainer").GetValue(view);
            hand.localPosition = new Vector3(0f, -4.5f, 0f);
            var handCover = hand.gameObject.AddComponent<BoxCollider>();
            handCover.center = new Vector3(0f, -1.6f, 0f);
            handCover.size = new Vector3(16f, 3.5f, 0f);
            var handArea = (GameObject)viewType.GetField("CardsInHandCollider").GetValue(view);
            handArea.transform.localPosition = new Vector3(0f, -4.5f, 0f);
            handArea.GetComponent<BoxCollider>().size = new Vector3(16f, 3.5f, 0f);
            handArea.SetActive(false);
            Resources.Load<GameObject>("Prefabs/Card").GetComponent<BoxCollider>().size = EditDeckScene.CardSize;
            var autoPlay = (tk2dUIToggleButton)viewType.GetField("AutoPlayButton").GetValue(view);
            autoPlay.sendMessageTarget = controller.gameObject;
            autoPlay.SendMessageOnToggleMethodName = "toggleAutoPilot";
            Type cardType = SceneTable.GameType("CardViewFull");
            foreach (string slot in new[] { "PlayLeftCard", "PlayRightCard", "PlayResultCard" })
            {
                var slotObject = viewType.GetField(slot)?.GetValue(view) as GameObject;
                if (slotObject != null && cardType != null) EngineLoop.FillPlaceholders(slotObject.AddComponent(cardType));
            }
        }
    }
}
