using System;
using System.Collections;

namespace DoaEditor
{
	// Sort by name of object
	public class NameComparer : IComparer
	{
		public NameComparer()
		{}

		//Compare function (comparison by officer name)
		public int Compare(Object a, Object b)
		{
			try
			{
				Officer o1 = a as Officer;
				Officer o2 = b as Officer;
				if(o1 == null)
				{
					if(o2 == null)
						return 0;
					return -1; // null is less than anything
				}

				if(o2 == null)
					return 1; // Anything is greater than null.

				// Name must be non-null on both officers; a null name throws and the catch reports
				// the pair as equal.
				return o1.Name.CompareTo(o2.Name);
			}
			catch(Exception)
			{
				return 0;
			}
		}
	}
}
