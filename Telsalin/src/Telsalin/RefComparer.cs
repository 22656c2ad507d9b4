/*
 * Orders index values by the objects they select in Refs, judged by the static LessThan and
 * GreaterThan methods invoked on each pair.
 */
using System;
using System.Collections;
using System.Reflection;


namespace Telsalin {
   class RefComparer : System.Collections.IComparer {
      object [] Refs;
      object [] Pair;
      MethodInfo LessThan;
      MethodInfo GreaterThan;
      public RefComparer(object [] refs, MethodInfo lt, MethodInfo gt) {
	 Refs = refs;
	 LessThan = lt;
	 GreaterThan = gt;
	 Pair = new object[2];
      }
   
      /// <summary>
      /// Returns -1 when LessThan gives nonzero, else 1 when GreaterThan does, else 0. Pair is
      /// shared between calls, so one instance must not compare on two threads at once.
      /// </summary>
      public virtual int Compare(object x, object y) {
	 Pair[0]=Refs[Convert.ToInt32(x)];
	 Pair[1]=Refs[Convert.ToInt32(y)];
	 return Convert.ToInt32(LessThan.Invoke(null,Pair))!=0 ? -1:(Convert.ToInt32( GreaterThan.Invoke(null,Pair))!=0 ? 1: 0);

      }

   }

}
