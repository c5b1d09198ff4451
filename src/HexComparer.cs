using System;
using System.Collections;

namespace DoaEditor {
	// Sort by hex pointer value of object
	public class HexComparer : IComparer {
		public HexComparer() {}
		
		//Compare function (comparison by hex pointer value)
		public int Compare(Object a, Object b) {
			try {
				Officer o1 = a as Officer;
				Officer o2 = b as Officer;
				if(o1 == null) {
					if(o2 == null)
						return 0;
					return -1; // null is less than anything
				}

				if(o2 == null)
					return 1; // Anything is greater than null.

				// Pointers are parsed as hex text, so "A0" sorts after "9F"; unparsable text makes
				// the pair compare equal.
				int i1 = int.Parse(o1.HexPointerValue,System.Globalization.NumberStyles.HexNumber);
				int i2 = int.Parse(o2.HexPointerValue,System.Globalization.NumberStyles.HexNumber);

				return i1.CompareTo(i2);
			}
			catch(Exception) {
				return 0;
			}
		}
	}
}
