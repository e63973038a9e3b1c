/*
 * Null-tolerant wrappers around IEquivatable. Two nulls are equivalent and a single null is not.
 * The same reference returns true early. Otherwise the second operand is asserted to be a T before
 * the instance comparison. EquivHashCode gives 0 for null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

using static JaltaRix.Helpers.Assertions.AssertionHelper;

namespace JaltaRix.Helpers.Traits.Equivatable
{
	public static class EquivatableTrait
	{
		public static Boolean Equiv<T>([AllowNull] this IEquivatable<T> obj1, [AllowNull] IEquivatable<T> obj2)
			where T : IEquivatable<T>
		{
			if (obj1 == null) return obj2 == null;
			if (obj2 == null) return obj1 == null;
			if (obj1 == obj2) return true;
			return obj1.Equiv(obj2.AssertCast<T>());
		}

		public static Boolean NotEquiv<T>([AllowNull] this IEquivatable<T> obj1, [AllowNull] IEquivatable<T> obj2)
			where T : IEquivatable<T>
		{
			return !Equiv(obj1, obj2);
		}

		public static Int32 EquivHashCode<T>([AllowNull] this IEquivatable<T> obj)
			where T : IEquivatable<T>
		{
			if (obj != null)
			{
				return obj.EquivHashCode();
			}
			return 0;
		}
	}
}
