/*
 * Names the kinds of repository; UNKNOWN comes first, so it is the default value.
 */
namespace Rendavan.Beans
{
	public enum RepositoryTypes
	{
		UNKNOWN, SUPPORTCENTER, LOCAL, PRELOAD,
	}
}
