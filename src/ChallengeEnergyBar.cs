using System;
using TMPro;
using static DorvaDex.AbstractManagers;

/// <summary>
/// A challenge's own energy: the bar, the energy icon and the time to the next point. Energy comes
/// back one point per recharge time, counted from the last recharge the server reported, like the
/// player's energy.
/// </summary>
public class ChallengeEnergyBar : tk2dUIProgressBar
{
    public AssetPrefab EnergyIcon;
    public TextMeshPro TimeText;

    private ServiceChallengeData _challenge;
    private long _shownSeconds = -1;

    public void initialize(ServiceChallengeData challenge)
    {
        _challenge = challenge;
        MaxValue = _challenge.MaxEnergy;
        Value = CurrentEnergy();
        if (EnergyIcon != null && _challenge.EnergyAsset != null)
        {
            EnergyIcon.LoadAsset(_challenge.EnergyAsset, "Prefabs/", "Prefabs/LoadWheel");
        }
        _shownSeconds = -1;
    }

    void Update()
    {
        if (_challenge == null)
        {
            return;
        }

        int energy = CurrentEnergy();
        if (Value != energy)
        {
            Value = energy;
        }

        if (TimeText == null)
        {
            return;
        }
        long left = (energy < _challenge.MaxEnergy) ? SecondsToNextPoint() : 0;
        if (left != _shownSeconds)
        {
            _shownSeconds = left;
            // A full bar shows no timer. 3725 s shows "1:02:05" and 125 s shows "2:05", as on the
            // player's energy bar.
            if (left <= 0)
            {
                TimeText.text = string.Empty;
            }
            else if (left > 3600)
            {
                TimeText.text = string.Format("{0:D}:{1:D2}:{2:D2}", left / 3600, (left % 3600) / 60, left % 60);
            }
            else
            {
                TimeText.text = string.Format("{0:D}:{1:D2}", left / 60, left % 60);
            }
        }
    }

    /// <summary>
    /// Energy above the maximum, as from a refill item, does not grow further.
    /// </summary>
    private int CurrentEnergy()
    {
        if (_challenge.Energy >= _challenge.MaxEnergy || _challenge.EnergyRechargeTime <= 0)
        {
            return _challenge.Energy;
        }
        long gained = SecondsSinceUpdate() / _challenge.EnergyRechargeTime;
        return (int)Math.Min(_challenge.Energy + gained, _challenge.MaxEnergy);
    }

    private long SecondsToNextPoint()
    {
        if (_challenge.EnergyRechargeTime <= 0)
        {
            return 0;
        }
        return _challenge.EnergyRechargeTime - (SecondsSinceUpdate() % _challenge.EnergyRechargeTime);
    }

    private long SecondsSinceUpdate()
    {
        return (long)GameTime.seconds - _challenge.EnergyUpdateTime;
    }
}
