/*
 * Holds combat animation settings for the skill ids listed in "skill_id", filled by
 * Newtonsoft.Json from snake_case keys. The JsonProperty attributes let the deserializer reach the
 * private setters. Each of the five effect slots may be absent, and a matching Has flag reports
 * whether it was set.
 */
using Newtonsoft.Json;

public class ServiceCombatAnimationData
{
    public ServiceCombatAnimationData()
    {
    }

    [JsonProperty("skill_id")]
    public string[] Skills { get; private set; }

    [JsonProperty("actor_effect")]
    public ServiceCombatEffectData ActorEffect { get; private set; }

    [JsonProperty("projectile_effect")]
    public ServiceCombatEffectData ProjectileEffect { get; private set; }

    [JsonProperty("target_effect")]
    public ServiceCombatEffectData TargetEffect { get; private set; }

    [JsonProperty("target_player_effect")]
    public ServiceCombatEffectData TargetPlayerEffect { get; private set; }

    [JsonProperty("target_barrier_effect")]
    public ServiceCombatEffectData TargetBarrierEffect { get; private set; }

    [JsonProperty("rotate_projectile")]
    public bool RotateProjectile { get; private set; }

    [JsonProperty("pulse_actor")]
    public bool PulseActor { get; private set; }

    [JsonProperty("pulse_target")]
    public bool PulseTarget { get; private set; }

    [JsonProperty("status_change_delay")]
    public float StatusChangeDelay { get; private set; }

    /// <summary>
    /// Each Has flag is false when its effect key was missing or null in the JSON, since that
    /// leaves the property null, so check it before using the effect.
    /// </summary>
    public bool HasActorEffect { get { return ActorEffect != null; } }
    public bool HasProjectileEffect { get { return ProjectileEffect != null; } }
    public bool HasTargetEffect { get { return TargetEffect != null; } }
    public bool HasTargetPlayerEffect { get { return TargetPlayerEffect != null; } }
    public bool HasTargetBarrierEffect { get { return TargetBarrierEffect != null; } }
}
