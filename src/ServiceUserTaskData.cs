/*
 * Describes one user task, with its type, slot, task ids and start and end times, mapped from
 * JSON. Map leaves every field unchanged when given null and defaults missing keys to 0.
 */
using DorvaDex.Data;

public class ServiceUserTaskData : ServiceData
{
    /// <summary>
    /// These are the values Map can read into Type from task_type.
    /// </summary>
    public static int TYPE_RESEARCH = 1;
    public static int TYPE_TRAINING = 2;
    public static int TYPE_MASTERY = 3;

    public ServiceUserTaskData() : base()
    {
    }

    public ServiceUserTaskData(JSONObject json)
    {
        Map(json);
    }

    public int Type { get; set; }
    public int Index { get; set; }
    public int Slot { get; set; }
    public int TaskID1 { get; set; }
    public int TaskID2 { get; set; }
    public long StartTime { get; set; }
    public long EndTime { get; set; }

    /// <summary>
    /// Map does not call base.Map, so only the task keys below are read.
    /// </summary>
    public override void Map(JSONObject json)
    {
        if (json == null)
        {
            return;
        }

        Type = JSONUtils.ToJSONInt(json, "task_type", 0);
        Index = JSONUtils.ToJSONInt(json, "task_index", 0);
        Slot = JSONUtils.ToJSONInt(json, "slot_index", 0);
        TaskID1 = JSONUtils.ToJSONInt(json, "task_id_1", 0);
        TaskID2 = JSONUtils.ToJSONInt(json, "task_id_2", 0);
        StartTime = JSONUtils.ToJSONInt(json, "start_time", 0);
        EndTime = JSONUtils.ToJSONInt(json, "end_time", 0);
    }
}
