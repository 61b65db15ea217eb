/*
 * Keeps the latest slot machine data from API responses and starts pull and refresh requests as
 * coroutines. Both a new data response and marking the jackpot seen broadcast SLOT_MACHINE_UPDATE.
 * Jackpot-seen flags live in PlayerPrefs, keyed by the next jackpot reset time.
 */
using System;
using DorvaDex.Data;
using UnityEngine;

public class SlotMachineManager : GameManager
{
    public override void Startup()
    {
        _status = TManagerStatus.Started;
    }

    public override void Shutdown()
    {
        _status = TManagerStatus.Shutdown;
    }

    public override void OnAPIResponse(DorvaDex.Data.JSONObject json)
    {
        if (json.HasField("slot_machine_data"))
        {
            // The whole object is replaced; responses without this field keep the previous data.
            SlotInfo = json.ToJSONValue<ServiceSlotMachineData>("slot_machine_data", null);
            Messenger.Broadcast("SLOT_MACHINE_UPDATE");
        }
    }

    public bool IsEnabled()
    {
        return Managers.Player.ConfigData.SlotMachineEnabled;
    }

    public ServiceSlotMachineData SlotInfo { get; private set; }

    public void PullSlotMachine(Action<SlotMachinePullResponse> callback)
    {
        StartCoroutine(Service.PullSlotMachine(callback));
    }

    public Coroutine UpdateSlotMachineData(Action<GameServiceResponse> callback)
    {
        return StartCoroutine(Service.UpdateSlotMachineData(callback));
    }

    public bool HasSeenJackpot()
    {
        // Reports seen until any data has arrived.
        if (SlotInfo == null) { return true; }
        return PlayerPrefs.GetInt("slotMachineJackpotSeen." + SlotInfo.NextJackpotResetTime, 0) > 0;
    }

    public void MarkJackpotAsSeen()
    {
        if (SlotInfo == null) { return; }
        // A reset time of 1000 gives key "slotMachineJackpotSeen.1000", so a new reset time starts
        // unseen.
        PlayerPrefs.SetInt("slotMachineJackpotSeen." + SlotInfo.NextJackpotResetTime, 1);
        Messenger.Broadcast("SLOT_MACHINE_UPDATE");
    }
}
