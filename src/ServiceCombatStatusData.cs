/*
 * Turns one card status from a combat turn result into a flag, an integer value, an optional
 * string and the skill ID derived from the flag. Instances come either from explicit values or
 * from JSON through Map. Map accepts "value" as an object, a number or a numeric or free-form
 * string. Both routes derive OriginatingSkill from StatusFlag through getSkillId, so the flag must
 * be set before the skill can be derived.
 */
using DorvaDex;
using static DorvaDex.SLog;
using DorvaDex.Data;
using System;
using System.Collections.Generic;
using LanviMex.Data;


/// <summary>Data for a single card status within combat turn results.</summary>
public class ServiceCombatStatusData : ServiceData
{
    public const string STATUS_WAIT = "wait";
    public const string STATUS_HEALTH = "health";
    public const string STATUS_BASE_HEALTH = "base_health";
    public const string STATUS_ARMOR = "armor";
    public const string STATUS_INSPIRE = "inspire";
    public const string STATUS_ATTACK = "attack";
    public const string STATUS_BASE_ATTACK = "base_attack";
    public const string STATUS_ATTACK_BOOST = "attack_boost";
    public const string STATUS_WEAKEN = "weaken";
    public const string STATUS_BARRIER = "barrier";
    public const string STATUS_POISON = "poison";
    public const string STATUS_BERSERK = "berserk";
    public const string STATUS_COOLDOWN = "cooldown";
    public const string STATUS_BODYGUARD = "bodyguard";
    public const string STATUS_HIJACK = "hijack";
    public const string STATUS_SKILL = "skill_value";
    public const string STATUS_SCORCH = "scorch";

    public const string IMBUED_SKILL = "imbued_value";
    
    static Dictionary<string, int> bcd;

    public ServiceCombatStatusData() { }

    public ServiceCombatStatusData(int CardUID, string StatusFlag, int StatusValue, string StatusString = "")
    {
        this.CardUID = CardUID;
        this.StatusFlag = StatusFlag;
        this.StatusValue = StatusValue;
        this.StatusString = StatusString;
        // Derived here rather than passed in, so OriginatingSkill always matches the flag given; a
        // flag such as "health" yields null.
        this.OriginatingSkill = getSkillId(StatusFlag);
    }

    public ServiceCombatStatusData(JSONObject json)
    {
        // Only Map runs, so a JSON object without "value" leaves StatusValue at 0 and StatusString
        // at null.
        Map(json);
    }


    /// <summary>Gets or sets the card UID for the status.</summary>
    public int CardUID { get; set; }

    /// <summary>Gets or sets the status flag.</summary>
    public string StatusFlag { get; set; }

    /// <summary>Gets or sets the integer value that could represent a bonus or other game stat.</summary>
    public int StatusValue { get; set; }

    /// <summary>Gets or sets the string value for special status types (e.g. IDs).</summary>
    public string StatusString { get; set; }

    /// <summary>Gets or sets the skill id that initiated this card status effect.</summary>
    public string OriginatingSkill { get; set; }


    // JSON mapping
    public override void Map(JSONObject json)
    {
        base.Map(json);

        CardUID = json.ToJSONInt("card_uid");
        // A missing "status_flag" becomes "ERROR", which getSkillId does not recognise, so
        // OriginatingSkill ends up null.
        StatusFlag = json.ToJSONString("status_flag", "ERROR");

        OriginatingSkill = getSkillId(StatusFlag);

        if (json.HasField("value"))
        {
            JSONObject statusValueJson = json.GetField("value");

            // In object form, each key/value pair overwrites the previous one, so the last pair
            // enumerated is kept; for example {"x":"3"} gives StatusValue 3 and StatusString "x".
            if (statusValueJson.type == JSONObject.Type.OBJECT)
            {                
                Dictionary<string, string> statusValue = statusValueJson.ToDictionary();

                foreach (KeyValuePair<string, string> entry in statusValue) 
                {
                    // int.Parse throws a FormatException if the entry's value is not an integer
                    // string.
                    StatusValue = int.Parse(entry.Value);
                    StatusString = entry.Key;
                }
            }
            else if (statusValueJson.type == JSONObject.Type.NUMBER)
            {
                StatusValue = statusValueJson.OwnToJSONInt();
                // In number form the string part is read from a separate "status_string" field.
                StatusString = json.ToJSONString("status_string");
            }
            else if(statusValueJson.type == JSONObject.Type.STRING || statusValueJson.type == JSONObject.Type.NUMBER)
            {
                _Log<Network>.Warn("\"value\" field in combat status was a string, should be sent as a number directly");
                string valueString = statusValueJson.OwnToJSONString();
                // Technically we should be accepting strings, so lets just try to parse the string
                int valInt;
                // For example, "7" gives StatusValue 7 and reads "status_string", while "abc"
                // gives StatusValue 0 and keeps "abc" itself as StatusString.
                bool succParse = int.TryParse(valueString, out valInt);
                if(succParse)
                {
                    StatusValue = valInt;
                    StatusString = json.ToJSONString("status_string");
                }else
                {
                    StatusValue = 0;
                    StatusString = valueString;
                }
            }
            else
            {
                // Other JSON types, such as arrays or booleans, end here without assigning
                // StatusValue or StatusString.
                MilaNex.Fail("The \"value\" field of a combat status was neither an object, a number, nor a string, what gives???");
            }
        }

    }



    /// <summary>
    /// Most recognised flags map to themselves, attack_boost maps to "rally" and armor maps to
    /// "armored". Flags with no case (wait, health, base_health, attack, base_attack, cooldown, or
    /// any unknown string) return null.
    /// </summary>
    private static string getSkillId(string statusFlag)
    {
        switch (statusFlag)
        {
            case (STATUS_WEAKEN):
                return STATUS_WEAKEN;

            case (STATUS_POISON):
                return STATUS_POISON;
            
            case (STATUS_ATTACK_BOOST):
                return "rally";

            case (STATUS_ARMOR):
                return "armored";

            case (STATUS_BARRIER):
                return STATUS_BARRIER;

            case (STATUS_INSPIRE):
                return STATUS_INSPIRE;

            case (STATUS_BERSERK):
                return STATUS_BERSERK;

            case (STATUS_HIJACK):
                return STATUS_HIJACK;

            case (STATUS_BODYGUARD):
                return STATUS_BODYGUARD;

            case (STATUS_SKILL):
                return STATUS_SKILL;

            case (STATUS_SCORCH):
                return STATUS_SCORCH;
        }

        return null;
    }

    public override string ToString()
    {
        return string.Format("[ServiceCombatStatusData: CardUID={0}, StatusFlag={1}, StatusValue={2}, StatusString={3} OriginatingSkill={4}]",
            CardUID, StatusFlag,  StatusValue,  StatusString,  OriginatingSkill);
    }
}
