/// <summary>
/// Named build configuration presets, numbered from NONE (0) to LIVE (5).
/// </summary>
public enum BuildConfigurationPredefinedSet
{
	NONE                          = 0,
	EDITOR                        = 1,
	DEVELOPMENT                   = 2,
	TEST_CONFIG                   = 3,
	TEST_BUNDLES                  = 4,
	LIVE                          = 5
}
