/*
 * Where a delivered result came from: no cache, the disk cache or the memory cache.
 */
namespace tordaVel
{
	public enum CacheSource
	{
		Uncached,
		Disk,
		Memory
	}
}
