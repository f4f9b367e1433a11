/*
 * Treats two media as equal when their IDs match exactly and two nulls as equal, and hashes by ID
 * so hashing agrees with that equality.
 */
using System.Collections.Generic;

namespace tordaVel.Models
{
	public class IAudioMediaComparer : IEqualityComparer<IAudioMedia>
	{
		public bool Equals(IAudioMedia x, IAudioMedia y)
		{
			if (x == null && y == null)
			{
				return true;
			}
			else if (x != null && y != null)
			{
				return x.ID.Equals(y.ID);
			}
			return false;
		}

		public int GetHashCode(IAudioMedia obj)
		{
			if (obj == null) return 0;
			return obj.ID.GetHashCode();
		}
	}
}
