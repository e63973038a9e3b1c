/*
 * Wraps a callback, or another disposable's Dispose, so that it runs when this object is disposed.
 * The + overloads combine operands into a DisposableChain, and the - overloads remove entries from
 * one. In the + overloads a null operand counts as absent: the other side is returned, wrapped if
 * needed, and a chain is built only from two non-null operands. The - overloads treat a chain
 * operand as its list of entries before filtering.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using JaltaRix.Helpers.Functional;

namespace JaltaRix.Helpers.Traits.Disposable
{
	public class DisposableAction : IDisposable
	{
		private readonly Action _onDispose;
		/// <summary>
		/// Set only by the IDisposable constructor, so that subtraction can find the entries
		/// wrapping a given object. It stays null for Action-based instances.
		/// </summary>
		private readonly IDisposable _disposable;

		public DisposableAction(Action onDispose)
		{
			_onDispose = onDispose;
		}
		public DisposableAction(IDisposable disposable) : this(disposable.Dispose)
		{
			_disposable = disposable;
		}

		public void Dispose() { _onDispose(); }

		public static DisposableAction operator +(DisposableAction d1, DisposableAction d2)
		{
			if (d1 == null) return d2;
			if (d2 == null) return d1;
			return new DisposableChain(new[] { d1, d2 });
		}

		public static DisposableAction operator +(DisposableAction d1, IDisposable d2)
		{
			if (d2 == null) return d1;
			if (d1 == null) return new(d2);
			return new DisposableChain(new[] { d1, new DisposableAction(d2) });
		}

		public static DisposableAction operator +(DisposableAction d1, Action d2)
		{
			if (d2 == null) return d1;
			if (d1 == null) return new(d2);
			return new DisposableChain(new[] { d1, new DisposableAction(d2) });
		}


		public static DisposableAction operator +(IDisposable d1, DisposableAction d2)
		{
			if (d1 == null) return d2;
			if (d2 == null) return new(d1);
			return new DisposableChain(new[] { new DisposableAction(d1), d2 });
		}

		public static DisposableAction operator +(Action d1, DisposableAction d2)
		{
			if (d1 == null) return d2;
			if (d2 == null) return new(d1);
			return new DisposableChain(new[] { new DisposableAction(d1), d2 });
		}

		public static DisposableAction operator -(DisposableAction d1, DisposableAction d2)
		{
			if (d1 == null) return null;
			if (d2 == null) return d1;
			// A chain counts as its own sequence of entries. Except also drops any duplicate
			// entries in d1.
			var lv1 = (IEnumerable<DisposableAction>)(d1 as DisposableChain) ?? d1.MkArray().AsEnumerable();
			var lv2 = (IEnumerable<DisposableAction>)(d2 as DisposableChain) ?? d2.MkArray().AsEnumerable();
			return new DisposableChain(lv1.Except(lv2));
		}

		public static DisposableAction operator -(DisposableAction d1, IDisposable d2)
		{
			if (d1 == null) return null;
			if (d2 == null) return d1;
			var lv1 = (IEnumerable<DisposableAction>)(d1 as DisposableChain) ?? d1.MkArray().AsEnumerable();
			// Matching is by reference on the wrapped object. Action-based entries have a null
			// _disposable, so they always stay.
			return new DisposableChain(lv1.Where(d => d._disposable != d2));
		}
	}
}
