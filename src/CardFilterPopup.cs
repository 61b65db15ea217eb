/*
 * Edits a CardFilter through toggle buttons and hands the result to a callback. Init turns every
 * toggle off, then switches on each toggle whose GameObject name equals a value in the given
 * filter. It builds the trait and skill toggles from the card manager when their rows are empty.
 * ApplyFilter reads the toggles back into a new CardFilter, passes it to the callback set by
 * SetOnAction, and hides the popup.
 */
using System;
using System.Linq;
using UnityEngine;

public class CardFilterPopup : Popup {
    public tk2dUIToggleButton[] Rarities;
    public tk2dUIToggleButton[] Fusions;
    public tk2dUIToggleButton[] Shows;
    public tk2dUIToggleButton[] SortTypes;

    [SerializeField] private tk2dUIToggleButton CharacterButton;
    [SerializeField] private tk2dUIToggleButton ObjectButton;

    public tk2dUIScrollableArea TraitsScrollPane;
    public tk2dUILayoutContainerSizer TraitsRow1;
    public tk2dUILayoutContainerSizer TraitsRow2;
    public tk2dUIToggleButton[] Traits { get; private set; }

    public tk2dUIScrollableArea SkillsScrollPane;
    public tk2dUILayoutContainerSizer SkillsRow1;
    public tk2dUILayoutContainerSizer SkillsRow2;
    public tk2dUIToggleButton[] Skills { get; private set; }

    public GameObject CardFilterToggleButtonPrefab;

    private CardFilter _filter;
    private Action<CardFilter> _OnAction;

    public CardFilterPopup Init(CardFilter filter = null) {
        base.Init();
        // A null filter is replaced with an empty one, so every toggle ends up off.
        _filter = filter != null ? filter : new CardFilter();

        foreach (var rarity in Rarities) {
            rarity.IsOn = false;
        }
        foreach (var rarity in _filter.Rarities) {
            foreach (var rarityObj in Rarities) {
                // Toggles are matched by name against the value's string form, e.g. rarity 3
                // selects the toggle named "3". A value with no matching toggle is ignored.
                if (rarityObj.name == rarity.ToString()) {
                    rarityObj.IsOn = true;
                    break;
                }
            }
        }

        foreach (var fusion in Fusions) {
            fusion.IsOn = false;
        }
        foreach (var fusion in _filter.Fusions) {
            foreach (var fusionObj in Fusions) {
                if (fusionObj.name == fusion.ToString()) {
                    fusionObj.IsOn = true;
                    break;
                }
            }
        }

        var spriteCharButton = CharacterButton.GetComponent<tk2dSprite>();
        Managers.Sprite.LoadSprite(spriteCharButton, "filter_character", 1);
        var spriteObjButton = ObjectButton.GetComponent<tk2dSprite>();
        Managers.Sprite.LoadSprite(spriteObjButton, "filter_object", 1);

        CharacterButton.IsOn = (_filter.Type == CardFilter.CardType.Character);
        ObjectButton.IsOn = (_filter.Type == CardFilter.CardType.Object);

        // These handlers keep the two type buttons exclusive: turning one on turns the other off.
        CharacterButton.OnToggle += x => { if (CharacterButton.IsOn) { ObjectButton.IsOn = false; } };;
        ObjectButton.OnToggle += x => { if (ObjectButton.IsOn) { CharacterButton.IsOn = false; } };;

        foreach (var show in Shows) {
            show.IsOn = false;
        }
        foreach (var show in _filter.Shows) {
            foreach (var showObj in Shows) {
                if (showObj.name == show.ToString()) {
                    showObj.IsOn = true;
                    break;
                }
            }
        }

        // Built only while the row is empty. Each toggle is named by its trait ID, which the
        // matching below and ApplyFilter both rely on.
        if (TraitsRow1.ItemCount == 0) {
            var traitsIDs = Managers.Card.getAllTraitIDs();
            Traits = new tk2dUIToggleButton[traitsIDs.Count];
            
            for(int i = 0; i < traitsIDs.Count; i++) {
                var toggle = Instantiate(CardFilterToggleButtonPrefab).GetComponent<tk2dUIToggleButton>();
                toggle.name = traitsIDs[i];
                var spriteTrait = toggle.transform.Find("Button").Find("Icon").GetComponent<tk2dSprite>();
                Managers.Sprite.LoadSprite(spriteTrait, Managers.Card.GetTraitByID(traitsIDs[i]).Icon, 1);

                // All trait toggles go into TraitsRow1, yet the scroll length still takes the
                // wider of the two rows.
                TraitsRow1.AddLayout(toggle.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
                Traits[i] = toggle;
            }
            TraitsScrollPane.ContentLength = Mathf.Max(TraitsRow1.GetInnerSize().x, TraitsRow2.GetInnerSize().x);
        }

        foreach (var trait in Traits) {
            trait.IsOn = false;
        }
        foreach (var trait in _filter.Traits) {
            foreach (var traitObj in Traits) {
                if (traitObj.name == trait) {
                    traitObj.IsOn = true;
                    break;
                }
            }
        }

        if (SkillsRow1.ItemCount == 0) {
            var skillIDs = Managers.Card.getAllSkillIDs(false);
            Skills = new tk2dUIToggleButton[skillIDs.Count];

            for (int i = 0; i < skillIDs.Count; i++) {
                var toggle = Instantiate(CardFilterToggleButtonPrefab).GetComponent<tk2dUIToggleButton>();
                toggle.name = skillIDs[i];
                var spriteSkill = toggle.transform.Find("Button").Find("Icon").GetComponent<tk2dSprite>();
                Managers.Sprite.LoadSprite(spriteSkill, Managers.Card.GetSkillTypeByID(skillIDs[i]).Icon, 1);

                // Skills alternate between rows. With five skills, indices 0, 2 and 4 go to
                // SkillsRow1 and 1 and 3 to SkillsRow2, and the scroll length is the wider row.
                if (i % 2 == 0) {
                    SkillsRow1.AddLayout(toggle.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
                }
                else {
                    SkillsRow2.AddLayout(toggle.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
                }
                Skills[i] = toggle;
            }
            SkillsScrollPane.ContentLength = Mathf.Max(SkillsRow1.GetInnerSize().x, SkillsRow2.GetInnerSize().x);
        }

        foreach (var skill in Skills) {
            skill.IsOn = false;
        }
        foreach (var skill in _filter.Skills) {
            foreach (var skillObj in Skills) {
                if (skillObj.name == skill) {
                    skillObj.IsOn = true;
                    break;
                }
            }
        }

        foreach (var sortType in SortTypes) {
            sortType.GetComponent<tk2dUIItem>().OnClickUIItem += OnSortToggle;
            sortType.IsOn = false;
        }
        foreach (var sortType in SortTypes) {
            // The sort toggle named like the filter's SortOrder, e.g. "Alpha", is switched on. If
            // no toggle has that name, all stay off.
            if (sortType.name == _filter.SortOrder.ToString()) {
                sortType.IsOn = true;
                break;
            }
        }

        return this;
    }

    /// <summary>
    /// Turns off every sort toggle not named like the clicked item, so at most the clicked one
    /// stays on.
    /// </summary>
    private void OnSortToggle(tk2dUIItem item) {
        foreach (var sortType in SortTypes) {
            if (sortType.name != item.name) {
                sortType.IsOn = false;
            }
        }
    }

    /// <summary>
    /// Resets every toggle, including sort and type, then applies. The callback therefore receives
    /// a filter with no restrictions and SortOrder None.
    /// </summary>
    public void ClearFilter() {
        foreach (var rarity in Rarities) {
            rarity.IsOn = false;
        }
        foreach (var fusion in Fusions) {
            fusion.IsOn = false;
        }
        foreach (var show in Shows) {
            show.IsOn = false;
        }
        foreach (var trait in Traits) {
            trait.IsOn = false;
        }
        foreach (var skill in Skills) {
            skill.IsOn = false;
        }
        foreach (var sortType in SortTypes) {
            sortType.IsOn = false;
        }
        CharacterButton.IsOn = false;
        ObjectButton.IsOn = false;

        ApplyFilter();
    }

    public void ApplyFilter() {
        // A new object is built rather than editing the one given to Init, so the caller receives
        // a separate filter.
        _filter = new CardFilter();

        foreach (var rarity in Rarities) {
            if (rarity.IsOn) {
                // Rarity, fusion and show toggle names must be integer strings, because int.Parse
                // throws on any other name.
                var rarityNum = int.Parse(rarity.name);
                _filter.Rarities.Add(rarityNum);
            }
        }

        foreach (var fusion in Fusions) {
            if (fusion.IsOn) {
                _filter.Fusions.Add(int.Parse(fusion.name));
            }
        }
        
        foreach (var show in Shows) {
            if (show.IsOn) {
                _filter.Shows.Add(int.Parse(show.name));
            }
        }

        foreach (var trait in Traits) {
            if (trait.IsOn) {
                _filter.Traits.Add(trait.name);
            }
        }

        foreach (var skill in Skills) {
            if (skill.IsOn) {
                _filter.Skills.Add(skill.name);
            }
        }

        // If both type buttons are on, Character wins.
        if (CharacterButton.IsOn) {
            _filter.Type = CardFilter.CardType.Character;
        }
        else if (ObjectButton.IsOn) {
            _filter.Type = CardFilter.CardType.Object;
        }
        else {
            _filter.Type = CardFilter.CardType.None;
        }

        // Sort toggles are read in array order, so if several are on, the last one wins. A name
        // other than Alpha, Attack or Defense leaves SortOrder at None.
        foreach (var sortType in SortTypes) {
            if (sortType.IsOn) {
                switch (sortType.name) {
                    case "Alpha":
                        _filter.SortOrder = CardFilter.TSortOrder.Alpha;
                        break;
                    case "Attack":
                        _filter.SortOrder = CardFilter.TSortOrder.Attack;
                        break;
                    case "Defense":
                        _filter.SortOrder = CardFilter.TSortOrder.Defense;
                        break;
                }
            }
        }

        // The callback runs before the popup hides. If no callback was set, OnAction does nothing.
        OnAction();
        Hide();
    }
    
    public void SetOnAction(Action<CardFilter> callback) {
        _OnAction = callback;
    }

    private void OnAction() {
        if (_OnAction != null)
            _OnAction(_filter);
    }
}
