/*
 * Picks particle effects for battle scenes and mutes them on weaker devices. GetInstance and
 * GetRandomInstance create a Transform from a prefab and pass it to EnsureQuality. EnsureQuality
 * compares the effect's required level with GetDeviceQuality and stops the particles when the
 * device falls short. Quality flags are kept in PlayerPrefs under a shared key prefix.
 */
using UnityEngine;

public class EffectsManager : GameManager
{
	public const int QUALITY_LOW = 1;
	public const int QUALITY_MED = 2;
	public const int QUALITY_HIGH = 3;
	
	public Transform[] SkillEffects;
	
	public override void Startup()
	{
		_status = TManagerStatus.Started;
	}
	
	public override void Shutdown()
	{
		_status = TManagerStatus.Shutdown;
	}
	
	/// <summary>
	/// Leaves the effect untouched when it is null or when the device level is at least minQuality.
	/// For example, minQuality 3 on a level-2 device stops and clears every child ParticleSystem
	/// and disables every legacy ParticleEmitter, so the object still exists but shows nothing.
	/// </summary>
	public void EnsureQuality(Transform effect, int minQuality = 1)
	{
		if(effect && GetDeviceQuality() < minQuality)
		{
			ParticleSystem[] particleSystems = effect.gameObject.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem ps in particleSystems) {
				ps.Stop();
				ps.Clear();
			}
			
			ParticleEmitter[] particleEmitters = effect.gameObject.GetComponentsInChildren<ParticleEmitter>();
			foreach(ParticleEmitter pe in particleEmitters) {
				pe.enabled = false;
			}
		}
	}
	
	public Transform GetInstance(TEffect effectType, string name, int minQuality = 1)
	{
		Transform source = null;
		switch(effectType) {
			case TEffect.Skill:
				source = InstanceByName(SkillEffects, name);
				break;
		}
		
		EnsureQuality (source, minQuality);
		
		return source;
	}
	
	public Transform GetRandomInstance(TEffect effectType, int minQuality = 1)
	{
		switch(effectType) {
			case TEffect.Skill:
				// Random.Range with int arguments excludes the upper bound, so the index runs from
				// 0 to Length-1.
				Transform instance = (Transform)Instantiate(SkillEffects[Random.Range(0, SkillEffects.Length)]);
				EnsureQuality(instance, minQuality);
				return instance;
		}
		
		return GetInstance(effectType, string.Empty, minQuality);
	}
	
	private Transform InstanceByName(Transform[] source, string name)
	{
		// Loads the prefab from Resources at "BattleFX/" plus the name and returns an instantiated
		// copy.
		return (Transform)Instantiate(Resources.Load("BattleFX/" + name, typeof(Transform)));
	}
	
	/// <summary>
	/// Returns QUALITY_HIGH in the editor. On a device, a graphics name that starts with one of the
	/// listed prefixes gives HIGH, or MED when the build flag below is set; any other name gives
	/// LOW.
	/// </summary>
	public int GetDeviceQuality()
	{
		if(Application.isEditor)
			return QUALITY_HIGH;
			
		string gpuName = SystemInfo.graphicsDeviceName;
		
		if(gpuName.StartsWith("PowerVR SGX 54") ||
			gpuName.StartsWith("Adreno (TM) 3") ||
			gpuName.StartsWith("NVIDIA Tegra 3") ||
			gpuName.StartsWith("Mali-4") ||
			gpuName.StartsWith("Mali-T6"))
		{
			// Amazon builds run at medium quality
			if(AppInfo.IsAmazonBuild)
				return QUALITY_MED;
			else
				return QUALITY_HIGH;
		}
		
		return QUALITY_LOW;
	}
	
	public void setQualityFlag(string key, int value)
	{
		// Keys are stored as "QualitySettings." plus the key, so "shadows" becomes
		// "QualitySettings.shadows"; getQualityFlag reads the same key.
		PlayerPrefs.SetInt("QualitySettings." + key, value);
	}
	
	public int getQualityFlag(string key, int def = 0)
	{
		return PlayerPrefs.GetInt("QualitySettings." + key, def);
	}
}
