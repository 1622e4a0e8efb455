/*
 * Policy and preference scopes numbered 1 to 6, with 1000 marking an invalid level.
 */
namespace Rendavan.Gur
{
	public enum RegistryLevel
	{
		ComputerPolicies = 1,
		UserPolicies = 2,
		DefaultUserPolicies = 3,
		ComputerPreferences = 4,
		UserPreferences = 5,
		DefaultUserPreferences = 6,
		InvalidLevel = 1000,
	}
}
