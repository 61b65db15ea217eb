/*
 * Keeps server data blocks on disk, keyed by ID and stored with a version, so the server can leave
 * out blocks the client already holds. Startup reads data_cache.dat from persistentDataPath and
 * registers AddAPIFields with SynapseServer.RegisterCommonAPIFields. AddAPIFields writes an
 * <id>_version form field for each cached entry. When a response lists entries under data_cache,
 * OnAPIResponse stores each block the server sent and then saves. Blocks the server left out are
 * replayed from the cache through AbstractManagers.DispatchAPIResponse.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using DorvaDex;
using DorvaDex.Data;
using UnityEngine;

public class DataCacheManager : AbstractManager
{
    [System.Serializable]
    class DataCache
    {
        [JsonProperty("id")] public string ID;
        [JsonProperty("version")] public string Version;
        public string Data;
    }

    private Dictionary<string, DataCache> DataMap;

    static string SAVE_PATH { get { return Application.persistentDataPath + "/data_cache.dat"; } }

    public override void PreInit()
    {
    }

    public override void Startup()
    {
        LoadCache();
        SynapseServer.RegisterCommonAPIFields(AddAPIFields);
        _status = TManagerStatus.Started;
    }

    public override void Shutdown()
    {
        _status = TManagerStatus.Shutdown;
    }

    private void LoadCache()
    {
        // If no file has been loaded, the map starts empty, so later lookups and writes never see
        // a null map.
        DataMap = SynSerializer.Load<Dictionary<string, DataCache>>(SAVE_PATH);
        if (DataMap == null)
        {
            DataMap = new Dictionary<string, DataCache>();
        }
    }

    private void SaveCache()
    {
        if (DataMap != null)
        {
            SynSerializer.Save(SAVE_PATH, DataMap);
        }
    }

    public override void OnAPIResponse(JSONObject json)
    {
        base.OnAPIResponse(json);

        if (json.HasField("data_cache"))
        {
            string jsonString = json.GetField("data_cache").baseString;
            List<DataCache> dataCacheList = JsonConvert.DeserializeObject<List<DataCache>>(jsonString);

            bool saveData = false;
            JSONObject response = null;
            foreach (DataCache data in dataCacheList)
            {
                // Example: the cache holds cards at version 3, and the request carried
                // cards_version=3. The server then lists {id: cards, version: 3} without a cards
                // field, so the else-if branch below supplies the cached JSON.
                if (json.HasField(data.ID))
                {
                    data.Data = json.GetField(data.ID).baseString;
                    DataMap[data.ID] = data;
                    saveData = true;
                }
                else if (DataMap.ContainsKey(data.ID))
                {
                    if (response == null)
                        response = new JSONObject(JSONObject.Type.OBJECT);

                    // The rebuilt response holds only the cached IDs as fields. Each manager,
                    // including this one, then receives it as if the server had sent it.
                    response.AddField(data.ID, new JSONObject(DataMap[data.ID].Data, true));
                }
                else
                {
                    MilaNex.Fail("Data cache specified key {0} but the data was neither cached locally nor provided by the server", data.ID);
                }
            }

            // Cached blocks are gathered into one object and dispatched once, after the loop.
            if (response != null)
                AbstractManagers.DispatchAPIResponse(response);

            if (saveData)
                SaveCache();
        }
    }

    private void AddAPIFields(WWWForm form)
    {
        if (DataMap == null || DataMap.Count <= 0)
            return;

        foreach (string key in DataMap.Keys)
        {
            // Each key becomes a field named <key>_version that carries the stored version string.
            form.AddField(key + "_version", DataMap[key].Version);
        }
    }

}
