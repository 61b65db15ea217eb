/*
 * Shows one skill's icon, name and value, and tints the text yellow while highlighted. Init reads
 * everything from the skill data through the card and sprite managers. NameText and ValueText are
 * optional and are skipped when unassigned.
 */
using TMPro;
using UnityEngine;

public class SkillDisplay : MonoBehaviour
{
    public tk2dSprite Icon;

    public TextMeshPro NameText;

    public TextMeshPro ValueText;

    private bool _IsHighlighted;

    public ServiceSkillData model { get; private set; }

    public bool IsHighlighted
    {
        get
        {
            return _IsHighlighted;
        }
        set
        {
            // Colors change only on a real change of value, so setting the same value again does
            // nothing.
            if (_IsHighlighted != value)
            {
                _IsHighlighted = value;
                if (_IsHighlighted)
                {
                    if (NameText != null)
                    {
                        NameText.color = Color.yellow;
                    }
                    if (ValueText != null)
                    {
                        ValueText.color = Color.yellow;
                    }
                }
                else
                {
                    if (NameText != null)
                    {
                        NameText.color = Color.white;
                    }
                    if (ValueText != null)
                    {
                        ValueText.color = Color.white;
                    }
                }
            }
        }
    }

    public void Init(ServiceSkillData skillData)
    {
        model = skillData;
        // The icon is loaded without a null check, so Icon must be assigned.
        Managers.Sprite.LoadSprite(Icon, Managers.Card.getSkillIcon(model.SkillID), 1);
        if (NameText != null)
        {
            NameText.text = Managers.Card.getSkillName(model.SkillID);
        }
        if (ValueText != null)
        {
            // The value shown is the skill's X field as plain text.
            ValueText.text = model.X.ToString();
        }
    }
}
