using System;

namespace Eppy
{
	/// <summary>
	/// An immutable object which can hold any combination of two variables.
	/// </summary>
	/// <typeparam name="T1">The type of one of the variables in the tuple.</typeparam>
	/// <typeparam name="T2">The type of the other variable in the tuple.</typeparam>
	public sealed class Tuple<T1, T2>
	{
		// readonly fields defined at object construction time.

		
		readonly T1 item1;
		
		
		readonly T2 item2;




		/// <summary>
		/// Create a new Tuple containing two objects.
		/// </summary>
		/// <param name="item1">The first object.</param>
		/// <param name="item2">The second object.</param>
		public Tuple(T1 item1, T2 item2)
		{
			this.item1 = item1;
			this.item2 = item2;
		}

		/// <summary>
		/// The first object in this tuple.
		/// </summary>
		public T1 Item1
		{
			get
			{
				return this.item1;
			}
		}

		/// <summary>
		/// The second object in this tuple.
		/// </summary>
		public T2 Item2
		{
			get
			{
				return this.item2;
			}
		}

		/// <inheritdoc/>
		public override string ToString()
		{
			return string.Format("Tuple({0}, {1})", Item1, Item2);
		}

		/// <inheritdoc/>
		public override int GetHashCode()
		{
			unchecked
			{
				int hash = 17;

				hash = hash * 23 + ((object)item1 ?? 0).GetHashCode();

				hash = hash * 23 + ((object)item2 ?? 0).GetHashCode();
				
				return hash;
			}
		}

		/// <inheritdoc/>
		public override bool Equals(object o)
		{
			if (o is Tuple<T1, T2> == false) { return false; }
			
			var t = (Tuple<T1, T2>)o;

			return this == t;
		}

		/// <inheritdoc/>
		public bool Equals(Tuple<T1, T2> other)
		{
			return this == other;
		}

		/// <summary>
		/// Unpack the two items from this tuple into a method which accepts two typed arguments.
		/// </summary>
		/// <param name="unpackerDelegate">The delegate to invoke with the unpacked two variables.</param>
		public void Unpack(Action<T1, T2> unpackerDelegate)
		{
			unpackerDelegate(Item1, Item2);
		}

		/// <summary>Test the equality of two tuples.</summary>
		/// <param name="a">A tuple.</param>
		/// <param name="b">Another tuple.</param>
		/// <returns>True if a and b contain the same items.</returns>
		public static bool operator ==(
			Tuple<T1, T2> a,
			Tuple<T1, T2> b)
		{
			// if a is null then return true if b is also null; false otherwise.
			if (object.ReferenceEquals(a, null))
				return object.ReferenceEquals(b, null);
			
			if (object.ReferenceEquals(b, null))
				return false;
			
			// then by each item.
			if (a.item1 == null && b.item1 != null) return false;
			
			if (a.item2 == null && b.item2 != null) return false;
			
			return
				(a.item1 == null || a.item1.Equals(b.item1)) &&
					(a.item2 == null || a.item2.Equals(b.item2));
		}

		/// <summary>Test the inequality of two tuples.</summary>
		/// <param name="a">A tuple.</param>
		/// <param name="b">Another tuple.</param>
		/// <returns>True if a and b don't contain the same items.</returns>
		public static bool operator !=(
			Tuple<T1, T2> a,
			Tuple<T1, T2> b)
		{
			return !(a == b);
		}
	}

	/// <summary>
	/// Creates tuples without naming their types.
	/// </summary>
	public static class Tuple
	{
		public static Tuple<T1, T2> Create<T1, T2>(T1 item1, T2 item2)
		{
			return new Tuple<T1, T2>(item1, item2);
		}
	}
}
