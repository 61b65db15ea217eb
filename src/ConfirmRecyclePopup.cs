/*
 * Recycle confirmation: Init sums the cards' recycle values and lists the cards alphabetically.
 * ConfirmRecycle and ClearList each run their callback if set, then hide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class ConfirmRecyclePopup : Popup
{
    public TextMeshPro SalvagePointsText;
    public CardScrollerViewNew CardScroller;
    private Action _OnClear;
    private Action _OnConfirm;

    public ConfirmRecyclePopup()
    {
    }

    public ConfirmRecyclePopup Init(List<ServiceCardData> cards)
    {
        base.Init();
        // Total of each card's recycle value; an empty list gives 0, shown as "+0".
        int points = cards.Sum((card) => Managers.Card.GetCardRecycleValue(card));

        SalvagePointsText.text = "+" + points;
        CardScroller.Init(cards, true);
        CardScroller.SortBy(CardScrollerViewNew.SortOrder.Alpha);
        return this;
    }

    public void SetOnClear(Action OnClear)
    {
        _OnClear = OnClear;
    }

    public void SetOnConfirm(Action OnConfirm)
    {
        _OnConfirm = OnConfirm;
    }

    public void ConfirmRecycle()
    {
        if (_OnConfirm != null)
            _OnConfirm();
        Hide();
    }

    public void ClearList()
    {
        if (_OnClear != null)
            _OnClear();
        Hide();
    }
}
