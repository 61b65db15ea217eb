using System.Collections;

/// <summary>
/// The player's energy for guild war fights. The war screen sets the value, or animates it when it
/// changes.
/// </summary>
public class GuildWarEnergyBar : tk2dUIProgressBar
{
    public void initialize(ServiceGuildWarData guildWarData)
    {
        MaxValue = guildWarData.MaxEnergy;
    }

    /// <summary>
    /// Coroutine: moves the bar to the new energy over a second.
    /// </summary>
    public IEnumerator AnimateUpdate(int energy)
    {
        yield return StartCoroutine(ValueTo(energy, 1f, 0.1f));
    }
}
