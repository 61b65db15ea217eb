/// <summary>
/// The effect sets EffectsManager hands out.
/// </summary>
public enum TEffect
{
	Skill,
}
