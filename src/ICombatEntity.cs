using System.Collections.Generic;

/// <summary>
/// Anything on the board that carries combat status flags: the leader portraits and the cards.
/// The combat animator reads and writes the flags through this, whichever of the two it hit.
/// </summary>
public interface ICombatEntity
{
    /// <summary>
    /// Replaces every flag with the given list; null clears them.
    /// </summary>
    void SetCombatStatus(List<ServiceCombatStatusData> status);

    /// <summary>
    /// Sets one flag, overwriting an earlier value for the same flag.
    /// </summary>
    void SetCombatStatus(string StatusFlag, int StatusValue, string StatusString = "");

    /// <summary>
    /// A flag that was never set reads as the entity's base value for it, or 0.
    /// </summary>
    int GetCombatStatus(string StatusFlag, string StatusString = "");
}
