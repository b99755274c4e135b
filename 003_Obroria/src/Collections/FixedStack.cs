/*
 * Provides a bounded last-in-first-out collection of objects. FixedStack is a thin facade whose
 * members forward to a nested FixedStackBase, which keeps the elements in an array one slot longer
 * than the capacity. Push writes at Top and advances it, while Pop and Peek step Top back, and Top
 * equal to Bottom means empty. Enumeration, CopyTo, ToArray, ToString, Equals and GetHashCode all
 * walk from the top element down to Bottom, so they see the most recently pushed item first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Obroria.Collections
{
	[Serializable()]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
	public class FixedStack : ICollection, ICloneable
	{
		/// <summary>
		/// Holds all element state; the wrapper's members forward to it, except IsSynchronized and
		/// Synchronized.
		/// </summary>
		private FixedStackBase _stack;

		public FixedStack(int capacity)
		{
			_stack = new FixedStackBase(capacity);
		}

		public FixedStack(ICollection collection)
		{
			_stack = new FixedStackBase(collection);
		}
		protected FixedStack() { }


		public class FixedStackBase : ICollection, ICloneable
		{
			#region Variable Mendeklarasikan
			protected readonly object[] Stack;//Untuk melakukan penyimpanan
			/// <summary>
			/// The constructors and Clear set this to 0 and CloneStack copies it; Push and Pop
			/// never move it.
			/// </summary>
			protected int Bottom;//untuk menyimpan stack terakhir
			/// <summary>
			/// One past the top element, so it equals Bottom when the stack is empty.
			/// </summary>
			protected int Top;//untuk menyimpan stack teratas
			#endregion

			#region Konstruktor
			public FixedStackBase(int capacity)
			{
				if (capacity < 0)
				{
					throw new ArgumentOutOfRangeException();
				}

				// we waste one element to determine the empty/full state
				Stack = new object[capacity + 1];
				Top = Bottom = 0;
			}
			/// <summary>
			/// The capacity equals the collection's Count, so the pushes fill it exactly, and the
			/// last item enumerated ends up on top.
			/// </summary>
			public FixedStackBase(ICollection collection)
			{
				Stack = new object[collection.Count + 1];
				Top = Bottom = 0;

				foreach (object o in collection)
				{
					Push(o);
				}
			}
			#endregion

			#region Properti
			public virtual int Capacity//Untuk mendapatkan jumlah total stack
			{
				get
				{
					return Stack.Length - 1;
				}
			}
			public virtual int Count//Untuk mendapatkan jumlah element stack
			{
				get
				{
					// Ring distance from Bottom to Top: with Stack.Length 4, Bottom 2 and Top 1,
					// the wrapped branch gives 4 - 2 + 1 = 3; with Bottom 0 and Top 3 the other
					// branch gives 3.
					if (Top < Bottom)
					{
						return Stack.Length - Bottom + Top;
					}
					else
					{
						return Top - Bottom;
					}
				}
			}
			public virtual bool IsSynchronized//Untuk mendapatkan status apakah variabel yang direferensikan adalah thread untuk diamankan
			{
				get
				{
					return false;
				}
			}
			public virtual object SyncRoot//Untuk mendapatkan objek ini
			{
				get
				{
					return this;
				}
			}
			#endregion

			#region Metode
			/// <summary>
			/// Count drops to 0 without clearing the slots, and the next Push writes from slot 0
			/// again.
			/// </summary>
			public virtual void Clear()//Untuk menggunakan jumlah elemen di stack menjdi 0
			{
				Top = 0;
				Bottom = 0;
			}
			/// <summary>
			/// Returns a FixedStack wrapper, not a FixedStackBase; only references are copied, so
			/// the clone shares the element objects.
			/// </summary>
			public virtual object Clone()//Melakukan clone terhadap stack
			{
				FixedStack stack = new FixedStack(this.Capacity);
				this.CloneStack(stack);
				return stack;
			}
			public virtual bool Contains(object obj)//Untuk melakukan pencarian apakah object termasuk di stack
			{
				// Cast adapts the non-generic enumeration so that LINQ's Contains can walk it
				// top-first with default equality.
				return this.Cast<object>().Contains(obj);
			}
			public virtual void CopyTo(Array array, int index)//Untuk mengkopi element stack terhadap array
			{
				if (array == null)
				{
					throw new ArgumentNullException();
				}
				if (array.Rank != 1)
				{
					throw new ArgumentException();
				}
				if (index < 0)
				{
					throw new ArgumentOutOfRangeException();
				}
				// The elements need Count slots starting at index; for example, Count 3 in a
				// length-4 array allows an index of at most 1.
				if (index + this.Count > array.Length)
				{
					throw new ArgumentException();
				}

				foreach (object o in this)
				{
					array.SetValue(o, index++);
				}
			}
			public override bool Equals(object obj)//untuk melakukan pengecekaan apakah objek yang direferensikan sama atau tidak
			{
				if (obj == (object)this)
				{
					return true;
				}

				// Only FixedStack wrappers compare by content; another FixedStackBase is equal
				// only when it is this same instance.
				FixedStack stack = obj as FixedStack;
				if (stack == null)
				{
					return false;
				}
				if (this.Count != stack.Count)
				{
					return false;
				}

				IEnumerator e = this.GetEnumerator();
				IEnumerator f = stack.GetEnumerator();

				// The counts already match, so f advances in step with e, and elements are
				// compared pairwise from the top down.
				while (e.MoveNext())
				{
					f.MoveNext();
					if (!object.Equals(e.Current, f.Current))
					{
						return false;
					}
				}

				return true;
			}
			/// <summary>
			/// Two nulls are equal; otherwise objA must be a FixedStack, whose Equals then compares
			/// by content.
			/// </summary>
			public static bool Equals(object objA, object objB)
			{
				if (objA == null && objB == null)
				{
					return true;
				}
				if (!(objA is FixedStack))
				{
					return false;
				}

				return objA.Equals(objB);
			}
			public virtual IEnumerator GetEnumerator()
			{
				return new FixedStackBase.Enumerator(this);
			}
			public override int GetHashCode()
			{
				// Order-sensitive hash in the same top-first order that Equals uses. For example,
				// pushing 2 then 5 gives 17*31+5 = 532, then 532*31+2 = 16494.
				int hash = 17;
				foreach (object o in this)
				{
					hash = unchecked(hash * 31 + (o == null ? 0 : o.GetHashCode()));
				}
				return hash;
			}
			public virtual object Peek()
			{
				if (Count == 0)
				{
					throw new System.InvalidOperationException();
				}

				// Top is one past the top element, so the top element sits at the previous index.
				return Stack[PrevIndex(Top)];
			}
			public virtual object Pop()
			{
				if (this.Count == 0)
				{
					throw new System.InvalidOperationException();
				}

				// Step back onto the top element, read it, then null the slot so the array drops
				// its reference.
				Top = this.PrevIndex(Top);
				object obj = Stack[Top];
				Stack[Top] = null;

				return obj;
			}
			public virtual void Push(object obj)
			{
				// The spare slot keeps a full stack distinguishable from an empty one. With
				// capacity 3, pushes fill slots 0..2 and Top becomes 3, so a fourth push throws;
				// capacity 0 rejects every push.
				if (this.Count == this.Capacity)
				{
					throw new System.InvalidOperationException();
				}

				Stack[Top] = obj;
				this.Top = this.NextIndex(Top);
			}
			public virtual object[] ToArray()
			{
				object[] array = new object[Count];
				CopyTo(array, 0);
				return array;
			}
			public override string ToString()
			{
				string s = "(";
				foreach (object o in this)
				{
					// Each element is followed by a three-character separator that is trimmed
					// after the loop; pushing 1 then 2 yields "(2 < 1)", and an empty stack yields
					// "()".
					s += (o == null ? "null" : o.ToString()) + " < ";
				}

				if (Count > 0)
				{
					s = s.Remove(s.Length - 3, 3);
				}
				s += ")";
				return s;
			}
			#endregion

			#region Utilities
			/// <summary>
			/// With Stack.Length 4, NextIndex wraps 3 to 0 and PrevIndex wraps 0 to 3.
			/// </summary>
			protected virtual int NextIndex(int index)
			{
				index++;
				if (index >= this.Stack.Length)
				{
					index = 0;		//reset back to 0 if we're at the end of our storage container
				}
				return index;
			}
			protected virtual int PrevIndex(int index)
			{
				index = (index - 1);
				if (index < 0)
				{
					index = Stack.Length - 1;	// reset back to end of our storage container if we're at the beginning
				}
				return index;
			}
			protected virtual FixedStack CloneStack(FixedStack stack)
			{
				// Only the occupied slots are copied, walking the ring from Bottom to Top; the
				// target array has the same length because Clone sized it with this Capacity.
				stack._stack.Top = Top;
				stack._stack.Bottom = Bottom;
				for (int i = Bottom; i != Top; i = NextIndex(i))
				{
					stack._stack.Stack[i] = this.Stack[i];
				}

				return stack;
			}
			#endregion


			/// <summary>
			/// MoveNext steps the index back before Current reads it, so with Bottom 0 and Top 3 it
			/// yields slots 2, 1 and 0, then returns false. Top is captured at creation and again
			/// on Reset.
			/// </summary>
			private class Enumerator : IEnumerator
			{
				FixedStackBase _stack;
				int _index;

				public Enumerator(FixedStackBase stack)
				{
					_stack = stack;
					_index = this._stack.Top;
				}

				public bool MoveNext()
				{
					if (_index == _stack.Bottom)
					{
						return false;// we've enumerated all elements
					}
					else
					{
						_index = _stack.PrevIndex(_index);
						return true;// there are more elements to enumerate
					}
				}
				public void Reset()
				{
					_index = _stack.Top;
				}
				public object Current
				{
					get
					{
						return _stack.Stack[_index];
					}
				}
			}
		}

		#region Properties
		public virtual int Capacity
		{
			get
			{
				return _stack.Capacity;
			}
		}
		public virtual int Count
		{
			get
			{
				return _stack.Count;
			}
		}
		public virtual bool IsSynchronized
		{
			get
			{
				return false;
			}
		}
		public virtual object SyncRoot
		{
			get
			{
				return _stack.SyncRoot;
			}
		}
		#endregion

		#region Methods
		public virtual void Clear()
		{
			_stack.Clear();
		}
		public virtual object Clone()
		{
			return _stack.Clone();
		}
		public virtual bool Contains(object obj)
		{
			return _stack.Contains(obj);
		}
		public virtual void CopyTo(Array array, int index)
		{
			_stack.CopyTo(array, index);
		}
		public override bool Equals(object obj)
		{
			return _stack.Equals(obj);
		}
		public static bool Equals(object stack1, object stack2)
		{
			return FixedStackBase.Equals(stack1, stack2);
		}
		public virtual IEnumerator GetEnumerator()
		{
			return _stack.GetEnumerator();
		}
		public override int GetHashCode()
		{
			return _stack.GetHashCode();
		}
		public virtual object Peek()
		{
			return _stack.Peek();
		}
		public virtual object Pop()
		{
			return _stack.Pop();
		}
		public virtual void Push(object obj)
		{
			_stack.Push(obj);
		}
		/// <summary>
		/// Returns the given instance itself; no wrapper is created.
		/// </summary>
		public static FixedStack Synchronized(FixedStack stack)
		{
			return stack;
		}
		public virtual object[] ToArray()
		{
			return _stack.ToArray();
		}
		public override string ToString()
		{
			return _stack.ToString();
		}
		#endregion
	}
}
