/*
 * Cuts a list into consecutive chunks of at most splitSize items, produced lazily as the caller
 * enumerates.
 */
using System.Collections.Generic;
using System.Linq;

namespace Symeza.Sync.DataAccess.Helpers
{
	public static class ListExtension
	{
		public static IEnumerable<List<T>> Split<T>(this List<T> source, int splitSize)
		{
			if (source != null && source.Any())
			{
				var posIndex = 0;
				while (posIndex < source.Count)
				{
					// Min shortens the last chunk: 5 items at size 2 give 2, 2, 1.
					yield return source.GetRange(posIndex, System.Math.Min(splitSize, source.Count - posIndex));
					posIndex += splitSize;
				}
			}
		}
	}
}
