// Part of the interpreter stand-in: .NET values to pockets and back, as the interpreter stores
// them. Characters are one byte each through the stand-in's own table of 256 characters;
// booleans are packed eight to a byte, the first in the high bit.
using System;
using System.Collections.Generic;

namespace Stubs {
   public unsafe partial class Interpreter {
      /// <summary>
      /// The stand-in's character table: codes 0-127 are ASCII, the rest APL symbols. The bridge
      /// gets it through SetUnicodeTable.
      /// </summary>
      static readonly Dictionary<char, byte> Codes = new Dictionary<char, byte>();
      public static readonly char[] Table = MakeTable();

      static char[] MakeTable() {
         char[] t = new char[256];
         string apl = "←→↑↓⍴⍳∊⍵⍺⎕⍞⌽⊖⍉⌈⌊×÷≤≥≠∨∧⍱⍲○⍟⌹⍋⍒⍎⍕⊂⊃∩∪⊥⊤⍝⍬⋄∇∆⍙≡≢⍷¨⍨⌶⍣⍤⍥⌸⌺⊆⊣⊢";
         for (int i = 0; i < 256; i++)
            t[i] = i < 128 ? (char)i : (i - 128 < apl.Length ? apl[i - 128] : (char)(0xE000 + i));
         for (int i = 0; i < 256; i++)
            Codes[t[i]] = (byte)i;
         return t;
      }

      public static byte Code(char c) {
         byte b;
         if (!Codes.TryGetValue(c, out b))
            throw new ArgumentException("no such character in the interpreter's table: " + c);
         return b;
      }

      /// <summary>
      /// A pocket for a value: string, char, bool, the integer types, double, Ref, Array (any
      /// rank) or object[] (nested). Integers take the smallest type that holds them all.
      /// </summary>
      public static Pocket* Make(object v) {
         if (v is Pocket*[] ps)
            return MakeNested(ps, new[] { ps.Length });
         if (v is Ref r)
            return NewRef(r.Handle);
         if (v is string s)
            return MakeArray(s.ToCharArray(), new[] { s.Length });
         if (v is Array a) {
            int[] shape = new int[a.Rank];
            for (int i = 0; i < a.Rank; i++)
               shape[i] = a.GetLength(i);
            return MakeArray(a, shape);
         }
         return MakeArray(new[] { v }, new int[0]);
      }

      static Pocket* MakeNested(Pocket*[] items, int[] shape) {
         Pocket* p = NewArray(Nested, shape);
         int* d = (int*)Data(p);
         for (int i = 0; i < items.Length; i++)
            d[i] = (int)items[i];
         return p;
      }

      static Pocket* MakeArray(Array a, int[] shape) {
         List<object> items = new List<object>();
         foreach (object o in a)
            items.Add(o);
         int et = TypeOf(items);
         Pocket* p = NewArray(et, shape);
         byte* d = Data(p);
         for (int i = 0; i < items.Count; i++) {
            object o = items[i];
            switch (et) {
               case Char: d[i] = Code((char)o); break;
               case Bool: if ((bool)o) d[i >> 3] |= (byte)(0x80 >> (i & 7)); break;
               case Int8: ((sbyte*)d)[i] = (sbyte)Convert.ToInt64(o); break;
               case Int16: ((short*)d)[i] = (short)Convert.ToInt64(o); break;
               case Int32: ((int*)d)[i] = (int)Convert.ToInt64(o); break;
               case Double: ((double*)d)[i] = Convert.ToDouble(o); break;
               default: ((int*)d)[i] = (int)Make(o); break;
            }
         }
         return p;
      }

      static int TypeOf(List<object> items) {
         int et = -1;
         foreach (object o in items) {
            int t;
            if (o is char) t = Char;
            else if (o is bool) t = Bool;
            else if (o is double || o is float) t = Double;
            else if (o is sbyte || o is byte || o is short || o is ushort || o is int || o is uint || o is long) {
               long n = Convert.ToInt64(o);
               t = (n >= sbyte.MinValue && n <= sbyte.MaxValue) ? Int8 : (n >= short.MinValue && n <= short.MaxValue) ? Int16 : Int32;
            }
            else t = Nested;
            if (et == -1) et = t;
            else if (et != t) {
               bool ints = (et >= Int8 && et <= Int32) && (t >= Int8 && t <= Int32);
               et = ints ? Math.Max(et, t) : ((et >= Int8 && et <= Double) && (t >= Int8 && t <= Double)) ? Double : Nested;
            }
         }
         return et == -1 ? Int8 : et;
      }

      /// <summary>
      /// The value a pocket holds: a scalar as its item, a vector of characters as a string,
      /// other arrays as .NET arrays of their shape (object[] when nested), a reference as Ref.
      /// </summary>
      public static object Read(Pocket* p) {
         if (p == null)
            return null;
         if ((short)p[2].word == RefCell)
            return new Ref(p[3].word);
         int et = ElementType(p);
         int[] shape = Shape(p);
         byte* d = Data(p);
         if (et == Char && shape.Length == 1) {
            char[] cs = new char[shape[0]];
            for (int i = 0; i < cs.Length; i++)
               cs[i] = Table[d[i]];
            return new string(cs);
         }
         Type t = et == Char ? typeof(char) : et == Bool ? typeof(bool) : et == Double ? typeof(double)
            : et == Nested ? typeof(object) : typeof(int);
         Array a = Array.CreateInstance(t, shape.Length == 0 ? new[] { 1 } : shape);
         int[] index = new int[shape.Length];
         for (int i = 0; i < a.Length; i++) {
            object o;
            switch (et) {
               case Char: o = Table[d[i]]; break;
               case Bool: o = (d[i >> 3] & (0x80 >> (i & 7))) != 0; break;
               case Int8: o = (int)((sbyte*)d)[i]; break;
               case Int16: o = (int)((short*)d)[i]; break;
               case Int32: o = ((int*)d)[i]; break;
               case Double: o = ((double*)d)[i]; break;
               default: o = Read((Pocket*)(uint)((int*)d)[i]); break;
            }
            if (shape.Length == 0)
               return o;
            a.SetValue(o, index);
            for (int k = shape.Length - 1; k >= 0 && ++index[k] == shape[k]; k--)
               index[k] = 0;
         }
         return a;
      }
   }
}
