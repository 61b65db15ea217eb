using DorvaDex;
using static DorvaDex.SLog;
using DorvaDex.Data;
using System.Collections.Generic;
using LanviMex.Data;
using LanviMex.Utils;


/// <summary>Data for the results of a combat action in a combat turn, with all results since the last such event.</summary>
public class ServiceCombatTurnData : ServiceData
{
    /// <summary>
    /// Lists start empty so the Has* checks can read Count without a null check.
    /// </summary>
    public ServiceCombatTurnData() { 
        BeginData = new List<ServiceCombatStatusData>();
        UpkeepData = new List<ServiceCombatActionData>();
        Draws = new List<ServiceCombatDrawData>();
        Plays = new List<ServiceCombatPlayData>();
        Actions = new List<ServiceCombatActionData>();
        EndData = new List<ServiceCombatStatusData>();
        AttackRemovals = new List<int>();
        DefendRemovals = new List<int>();
        OutcomeWin = false;
        OutcomeLoss = false;
     }

    /// <summary>
    /// This constructor runs the parameterless one first, so lists start empty before Map.
    /// </summary>
    public ServiceCombatTurnData(JSONObject json) : this()
    { 
        Map(json);
    }


    /// <summary>Gets or sets the turn number for these turn results.</summary>
    public int Turn { get; set; }

    /// <summary>Gets or sets the status data for all cards at the start of the turn.</summary>
    public List<ServiceCombatStatusData> BeginData { get; set; }

    /// <summary>Gets or sets the upkeep status after upkeep.</summary>
    public List<ServiceCombatActionData> UpkeepData { get; set; }

    /// <summary>Gets or sets the draw events for this turn.</summary>
    public List<ServiceCombatDrawData> Draws { get; set; }

    /// <summary>Gets or sets the play card events for this turn.</summary>
    public List<ServiceCombatPlayData> Plays { get; set; }

    /// <summary>Gets or sets the action status events for this turn.</summary>
    public List<ServiceCombatActionData> Actions { get; set; }

    /// <summary>Gets or sets the status data for all cards at the end of the turn.</summary>
    public List<ServiceCombatStatusData> EndData { get; set; }

    /// <summary>Gets or sets the opponent removal events for this turn (cards removed by attacks).</summary>
    public List<int> AttackRemovals { get; set; }

    /// <summary>Gets or sets the player removal events for this turn (cards removed by attacks).</summary>
    public List<int> DefendRemovals { get; set; }


    /// <summary>Gets or sets a value indicating whether the player won in this turn.</summary>
    public bool OutcomeWin { get; set; }

    /// <summary>Gets or sets a value indicating whether the player lost in this turn.</summary>
    public bool OutcomeLoss { get; set; }


    /// <summary>
    /// These checks dereference the lists, so each list must be non-null.
    /// </summary>
    public bool HasBeginData { get { return BeginData.Count > 0; } }
    public bool HasUpkeepData { get { return UpkeepData.Count > 0; } }
    public bool HasDraws { get { return Draws.Count > 0; } }
    public bool HasPlays { get { return Plays.Count > 0; } }
    public bool HasActions { get { return Actions.Count > 0; } }
    public bool HasEndData { get { return EndData.Count > 0; } }
    /// <summary>
    /// Map does not read the outcome flags. On a JSON-built instance they stay false unless set
    /// afterwards.
    /// </summary>
    public bool HasOutcome { get { return OutcomeWin || OutcomeLoss; } }


    // JSON mapping
    public override void Map(JSONObject json)
    {
        base.Map(json);

        // The turn number comes from this object's key in its parent, not from a field. For
        // example, the key "3" gives Turn 3.
        Turn = json.Key.ToInt();

        BeginData = json.ToJSONList<ServiceCombatStatusData>("begin");

        // Without "upkeep", UpkeepData keeps its previous value. On an instance built from JSON,
        // that value is an empty list.
        if(json.HasField("upkeep"))
        {
            UpkeepData = json.ToJSONList<ServiceCombatActionData>("upkeep");
        }

        Draws = json.ToJSONList<ServiceCombatDrawData>("draws");

        Plays = json.ToJSONList<ServiceCombatPlayData>("plays");

        Actions = json.ToJSONList<ServiceCombatActionData>("actions");

        EndData = json.ToJSONList<ServiceCombatStatusData>("end");

        AttackRemovals = json.ToJSONIntList("attack_kill");

        DefendRemovals = json.ToJSONIntList("defend_kill");
    }

    public override string ToString()
    {
        return string.Format("[ServiceCombatTurnData: Turn={0}, BeginData={1}, Draws={2}, Plays={3}, Actions={4}, EndData={5}, AttackRemovals={6}, DefendRemovals={7}]",
            Turn,BeginData, Draws,Plays,Actions,EndData,AttackRemovals,DefendRemovals);
    }
}
