/// <summary>
/// Set on the AppInfo asset. Development uses the dev server and keys in a debug build, Staging
/// the staging server, Release the live ones.
/// </summary>
public enum BuildConfiguration
{
	Development,
	Staging,
	Release,
}
