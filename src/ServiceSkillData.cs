/*
 * Holds a skill entry read by Newtonsoft.Json from the keys id, x, s, y, p and v; its flags
 * classify the Y string.
 */
using Newtonsoft.Json;


public class ServiceSkillData
{
    public ServiceSkillData() { }

    /// <summary>
    /// Copies each property; all are strings or ints, so the copy shares nothing mutable with data.
    /// </summary>
    public ServiceSkillData(ServiceSkillData data)
    {
        SkillID = data.SkillID;
        X = data.X;
        S = data.S;
        Y = data.Y;
        P = data.P;
        V = data.V;
        ImbuedValue = data.ImbuedValue;
    }

    [JsonProperty("id")]
    public string SkillID { get; set; }

    [JsonProperty("x")]
    public int X { get; set; }

    [JsonProperty("s")]
    public string S { get; set; }

    [JsonProperty("y")]
    public string Y { get; set; }

    [JsonProperty("p")]
    public int P { get; set; }

    [JsonProperty("v")]
    public int V { get; set; }

    public int ImbuedValue { get; set; }

    public bool HasModifier
    {
        // Empty, "0", null and the literal text "null" all mean no modifier.
        get { return Y != string.Empty && Y != "0" && Y != null && Y != "null"; }
    }

    public bool HasIPModifier
    {
        // A set Y of one character, such as "3", is an IP modifier; a longer one, such as "12", is
        // a trait modifier, so the two flags never both hold.
        get { return HasModifier && Y.Length == 1; }
    }

    public bool HasTraitModifier
    {
        get { return HasModifier && HasIPModifier == false; }
    }

    public bool IsImbued
    {
        get { return ImbuedValue > 0; }
    }

    public override string ToString()
    {
        return string.Format("ServiceSkillData {{ SkillID={0}, X={1}, S={2}, Y={3}, P={4}, V={5}, ImbuedValue={6} }}", SkillID, X, S, Y, P, V, ImbuedValue);
    }
}
