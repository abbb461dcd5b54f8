/*
 * Ordered list of property name and target value pairs for Tweener.
 */
using System.Collections.Generic;

namespace GameEntities
{
	public class TweenPairs : List<KeyValuePair<string, float>> {
		public void Add(string s, float f)
		{
            base.Add(new KeyValuePair<string, float>(s, f));
		}
	}
}
