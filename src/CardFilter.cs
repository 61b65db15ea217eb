/*
 * Holds filter criteria and tests one card against them. An empty list or a None type leaves that
 * criterion open, and a card must pass every criterion that is set. IsMatch does not use
 * SortOrder.
 */
using System;
using System.Linq;
using System.Collections.Generic;

public class CardFilter {
    public enum CardType {
        None,
        Character,
        Object
    }
    
    public enum TSortOrder {
        None,
        Alpha,
        Attack,
        Defense
    }

    public List<int> Rarities = new List<int>();
    public List<string> Traits = new List<string>();
    public List<int> Fusions = new List<int>();
    public List<int> Shows = new List<int>();
    public List<string> Skills = new List<string>();
    public CardType Type;
    public TSortOrder SortOrder;


    public bool IsMatch(ServiceCardData card) {

        if (Rarities.Count > 0 && !Rarities.Contains(card.Stats.Rarity)) {
            // A listed value 6 also admits any card whose BaseCard.IsFinalForm is true. With
            // Rarities {2, 6}, a final-form rarity-4 card passes but a plain rarity-4 card fails.
            if (!Rarities.Contains(6) || (!card.BaseCard.IsFinalForm))
            {
                return false;
            }
        }

        // Traits and skills match when the card has at least one of the listed values.
        if (Traits.Count > 0 && !Traits.Any(x => card.BaseCard.Traits.Any(y => y == x))) {
            return false;
        }

        if (Fusions.Count > 0 && !Fusions.Contains(card.Stats.FusionLevel)) {
            return false;
        }

        if (Shows.Count > 0 && !Shows.Contains(card.BaseCard.Type)) {
            return false;
        }

        if (Skills.Count > 0 && !Skills.Any(x => card.Stats.Skills.Any(y => y.SkillID == x))) {
            return false;
        }

        bool isMatchCharacter = (Type == CardType.Character);
        // Character requires IsCharacter to be true; Object requires it to be false.
        if (Type != CardType.None && (isMatchCharacter != card.BaseCard.IsCharacter)) {
            return false;
        }

        return true;
    }
}
