/*
 * Skill definitions loaded by Newtonsoft, plus string constants for known skill IDs. Localizable
 * texts are kept in private fields. They are exposed through properties that build a lookup key
 * from SkillTypeID and hand the raw JSON text to the localization helper as its second argument.
 * Presentation data such as icon, sound, animations, projectile, prefab asset, power and sort
 * order come straight from JSON through private setters.
 */
using Newtonsoft.Json;
using LanviMex.Utils;

namespace LanviMex.Data
{
	// skill effect id
	public class SkillType
	{
		/// <summary>
		/// Known skill ID strings; constant names and values differ in places, for example
		/// SKILL_BOOST holds "skill_value" and ATTACK holds "0".
		/// </summary>
		public const string QUEST_PROGRESS = "quest";
		public const string COMMANDER_MESSAGE = "commanderMessage";
		public const string ATTACK = "0";
		public const string RALLY = "rally";
		public const string RALLY_ALL = "rallyall";
		public const string ATTACK_BOOST = "attackboost";
		public const string STRIKE = "strike";
		public const string SLOW = "slow";
		public const string FAST = "fast";
		public const string ARMORED = "armored";
		public const string WEAKEN = "weaken";
		public const string WEAKEN_ALL = "weakenall";
		public const string BERSERK = "berserk";
		public const string PIERCE = "pierce";
		public const string COUNTER = "counter";
		public const string POISON = "poison";
		public const string POISON_STATUS = "poisonstatus";
		public const string BARRIER = "barrier";
		public const string BARRIER_ALL = "barrierall";
		public const string INVIGORATE = "invigorate";
		public const string OUTLAST = "outlast";
		public const string HEAL = "heal";
		public const string HEAL_ALL = "healall";
		public const string HEALTH_BOOST = "healthboost";
		public const string LEECH = "leech";
		public const string INSPIRE = "inspire";
		public const string SHRAPNEL = "shrapnel";
		public const string HIJACK = "hijack";
		public const string BODYGUARD = "bodyguard";
		public const string GIVE = "give";
		public const string SKILL_BOOST = "skill_value";
		public const string TRANSFORM = "transform";
		public const string SCORCH = "scorch";
		public const string NIMBUS = "nimbus";

		[JsonProperty("id")]
		public string SkillTypeID { get; private set; }
		
		[JsonProperty("name")]
		private readonly string _name;
		
		[JsonProperty("desc")]
		private readonly string _desc;
		
		[JsonProperty("short_desc")]
		private readonly string _shortDesc;
		
		[JsonProperty("icon")]
		public string Icon { get; private set; }
		
		[JsonProperty("order")]
		public int Order { get; private set; }
		
		/// <summary>
		/// Kept as the raw int from JSON; the Hidden property turns it into a flag.
		/// </summary>
		[JsonProperty("hidden")]
		private readonly int _hidden;
		
		[JsonProperty("sound")]
		public string Sound { get; private set; }
		
		[JsonProperty("target_anim")]
		public string TargetAnim { get; private set; }
		
		[JsonProperty("actor_anim")]
		public string ActorAnim { get; private set; }
		
		[JsonProperty("projectile")]
		public string Projectile { get; private set; }
		
		[JsonProperty("power")]
		public int Power { get; private set; }

		[JsonProperty("prefab")]
		public ServiceAssetPrefabData Asset { get; private set; }
		
		/// <summary>
		/// Key example: SkillTypeID "poison" gives "Strings/skill_poison_name"; Desc and ShortDesc
		/// use the "_desc" and "_short_desc" suffixes.
		/// </summary>
		public string Name
		{
			get
			{
				return LanviMex.Utils.LocalizationUtil.getLocalizedString ("Strings/skill_" + SkillTypeID + "_name", _name);
			}
		}
		
		public string Desc
		{
			get
			{
				return LanviMex.Utils.LocalizationUtil.getLocalizedString ("Strings/skill_" + SkillTypeID + "_desc", _desc);
			}
		}
		
		public string ShortDesc
		{
			get
			{
				return LanviMex.Utils.LocalizationUtil.getLocalizedString ("Strings/skill_" + SkillTypeID + "_short_desc", _shortDesc);
			}
		}
		
		/// <summary>
		/// Any positive value counts as hidden; 0 and negative values do not, and neither does the
		/// default 0 when "hidden" is absent.
		/// </summary>
		public bool Hidden
		{
			get
			{
				return _hidden > 0;
			}
		}
	}
}
