/*
 * Callback taking a result and the CacheSource it came from; contravariant in T, so a handler for
 * a base type fits.
 */
namespace tordaVel
{
	public delegate void CacheResultHandler<in T>(T result, CacheSource source);
}
