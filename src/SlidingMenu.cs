/*
 * Drives a collapsible menu bar whose buttons hide and repack according to player state. Start
 * hides the buttons that don't apply, slides the rest right to close the gaps, shrinks Length and
 * the frame to match, and applies the saved open state. OnToggle animates Container between 0 and
 * Length and stores the state. OnUpdate runs on toggles and on three update messages, and shows or
 * hides the inventory button and the notification dot. Start must find inventoryButton before
 * OnUpdate runs, because OnUpdate reads it.
 */
using System.Linq;
using UnityEngine;

public class SlidingMenu : MonoBehaviour
{
    public Transform Container;

    public tk2dUIToggleButton Tab;

    public float Length;

    public BoxCollider Blocker;

    public GameObject Notification;

    public tk2dSlicedSprite InnerFrame;

    public float ButtonSpacing = 0.9f;

    private GameObject inventoryButton;

    private void Start()
    {
        // A missing key reads as 0, so the menu starts open until a collapse has been saved.
        Tab.IsOn = PlayerPrefs.GetInt("main_menu_collapsed") == 0;
        Tab.OnToggle += OnToggle;
        int hiddenCount = 0;
        // Visits the direct children of the frame, inactive ones included, from right to left.
        // Each visible button can then shift right by the number of hidden buttons already seen.
        foreach (Transform item in from x in InnerFrame.GetComponentsInChildren<Transform>(true)
                                   where x.parent == InnerFrame.transform
                                   orderby x.localPosition.x descending
                                   select x)
        {
            if (item.parent != InnerFrame.transform)
            {
                continue;
            }

            if (item.name == "Mailbox Button" && !Managers.Mailbox.IsMailEnabled)
            {
                item.gameObject.SetActive(false);
            }

            if (item.name == "DailyRewardsButton" &&
                (Managers.Player.Level < 3 || Managers.LoginBonus.WeeklyLoginBonus == null))
            {
                item.gameObject.SetActive(false);
            }

            // The guild button is hidden when there are no level locks and the player is below the
            // unlock level, or whenever the guild island is enabled.
            if (item.name == "GuildButton" &&
                (Managers.Player.ConfigData.FeatureLevelLocks == null &&
                 Managers.Player.Level < Managers.Player.ConfigData.GuildUnlockLevel ||
                 Managers.Player.ConfigData.GuildIslandEnabled))
            {
                item.gameObject.SetActive(false);
            }

            if (item.name == "Inventory Button")
            {
                inventoryButton = item.gameObject;
            }

            if (item.name == "SlotMachineButton" && !Managers.Player.ConfigData.SlotMachineEnabled)
            {
                item.gameObject.SetActive(false);
            }

            // For example, with spacing 0.9 and two hidden buttons to its right, a button moves
            // 1.8 right. Buttons already inactive in the prefab count as hidden too.
            if (item.gameObject.activeSelf)
            {
                if (hiddenCount > 0)
                {
                    item.transform.Translate(hiddenCount * ButtonSpacing, 0f, 0f);
                }
            }
            else
            {
                hiddenCount++;
            }
        }
        Length -= hiddenCount * ButtonSpacing;
        // Frame width is Length times 100 minus 20. For example, Length 5 with two hidden buttons
        // at 0.9 becomes 3.2, which gives 300.
        InnerFrame.dimensions = new Vector2(Length * 100f - 20f, InnerFrame.dimensions.y);
        OnUpdate();
        OnToggle(Tab);
        Messenger.AddListener("ACHIEVEMENTS_UPDATED", OnUpdate);
        Messenger.AddListener("ITEM_INVENTORY_UPDATED", OnUpdate);
        Messenger.AddListener("MAILBOX_UPDATED", OnUpdate);
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener("ACHIEVEMENTS_UPDATED", OnUpdate);
        Messenger.RemoveListener("ITEM_INVENTORY_UPDATED", OnUpdate);
        Messenger.RemoveListener("MAILBOX_UPDATED", OnUpdate);
    }

    private void OnToggle(tk2dUIToggleButton toggle)
    {
        PlayerPrefs.SetInt("main_menu_collapsed", toggle.IsOn ? 0 : 1);
        // Stops any slide still running, so the new chain does not fight it over Container's
        // position.
        Go.killAllTweensWithTarget(Container);
        OnUpdate();
        if (toggle.IsOn)
        {
            // Opening dips to -0.3, shows the frame as it overshoots to Length + 0.5, then settles
            // at Length, taking 0.4s in all.
            GoTweenChain goTweenChain = new GoTweenChain();
            goTweenChain.autoRemoveOnComplete = true;
            goTweenChain.append(new GoTween(Container, 0.1f, new GoTweenConfig()
                .localPosition(new Vector3(-0.3f, 0f, 0f)).setEaseType(GoEaseType.QuadOut)));
            GoTween goTween = new GoTween(Container, 0.2f, new GoTweenConfig()
                .localPosition(new Vector3(Length + 0.5f, 0f, 0f)).setEaseType(GoEaseType.QuadIn));
            goTween.setOnBeginHandler(delegate
            {
                InnerFrame.gameObject.SetActive(true);
            });
            goTweenChain.append(goTween);
            goTweenChain.append(new GoTween(Container, 0.1f, new GoTweenConfig()
                .localPosition(new Vector3(Length, 0f, 0f)).setEaseType(GoEaseType.QuadOut)));
            goTweenChain.play();
            Blocker.enabled = false;
        }
        else
        {
            // Closing mirrors this: it overshoots, slides to -0.3, hides the frame once that step
            // ends, then settles at 0.
            GoTweenChain goTweenChain2 = new GoTweenChain();
            goTweenChain2.autoRemoveOnComplete = true;
            goTweenChain2.append(new GoTween(Container, 0.1f, new GoTweenConfig()
                .localPosition(new Vector3(Length + 0.5f, 0f, 0f)).setEaseType(GoEaseType.QuadOut)));
            GoTween goTween2 = new GoTween(Container, 0.2f, new GoTweenConfig()
                .localPosition(new Vector3(-0.3f, 0f, 0f)).setEaseType(GoEaseType.QuadIn));
            goTween2.setOnCompleteHandler(delegate
            {
                InnerFrame.gameObject.SetActive(false);
            });
            goTweenChain2.append(goTween2);
            goTweenChain2.append(new GoTween(Container, 0.1f, new GoTweenConfig()
                .localPosition(Vector3.zero).setEaseType(GoEaseType.QuadOut)));
            goTweenChain2.play();
            Blocker.enabled = true;
        }
    }

    private void OnUpdate()
    {
        bool activeSelf = inventoryButton.activeSelf;
        inventoryButton.SetActive(Managers.Player.ConfigData.InventoryEnabled && Managers.Items.HasItems());
        // Buttons are repacked only when the inventory button's visibility actually changed.
        if (activeSelf != inventoryButton.activeSelf)
        {
            bool pastInventoryButton = false;
            foreach (Transform item in from x in InnerFrame.GetComponentsInChildren<Transform>(true)
                                       where x.parent == InnerFrame.transform
                                       orderby (x.name == "Inventory Button") ? (x.localPosition.x + 0.1f) : x.localPosition.x descending
                                       select x)
            {
                if (item.gameObject.activeSelf && pastInventoryButton)
                {
                    // Buttons left of the inventory button move one spacing left when it appears
                    // and one spacing right when it hides.
                    item.transform.Translate((inventoryButton.activeSelf ? (0f - ButtonSpacing) : ButtonSpacing), 0f, 0f);
                }
                else if (item.name == "Inventory Button")
                {
                    pastInventoryButton = true;
                }
            }
            Length += (inventoryButton.activeSelf ? ButtonSpacing : (0f - ButtonSpacing));
            InnerFrame.dimensions = new Vector2(Length * 100f - 20f, InnerFrame.dimensions.y);
            if (Tab.IsOn)
            {
                // An open menu jumps straight to the new Length; a closed one stays at 0.
                Container.localPosition = new Vector3(Length, 0f, 0f);
            }
        }
        // The dot shows only while collapsed, and only when there are unseen achievements or
        // progress, new items or new mail.
        Notification.SetActive(!Tab.IsOn && (Managers.Achievement.UnseenAchievementCount() + Managers.Achievement.UnseenProgressCount() > 0 || Managers.Items.HasNewItems || Managers.Mailbox.HasNewMail));
    }
}
