using System;
using System.IO;

namespace TelsalinNet {
   /// <summary>
   /// The interpreter's table of 256 characters: a one-byte character code to Unicode.
   /// </summary>
   public class AV {
      /// <summary>
      /// Named positions in the table, each at the code of the character that the code generator
      /// writes it as: ASCII ones at their own code, the APL symbols where the interpreter keeps them.
      /// </summary>
      public enum I {
         Nul = 0, Tab = 9, Lf = 10, Cr = 13,
         Quote = '"', Quad = '\'', CircleBar = '(', QuadQuote = ')', Plus = '+', Comma = ',', Minus = '-',
         Zero = '0', Semicolon = ';', LeftAngle = '<', Equal = '=', RightAngle = '>', Delta = 'N',
         DeltaUnderbar = 'S', Caret = '^', Residue = '|',
         LeftArrow = 128, QuadCreateInstance = 132, Omega = 135, QuadObject = 137, Times = 144, Divide,
         LessOrEqual, GreaterOrEqual, NotEqual, Or, And, Membership = 160, LampString = 166,
         RightArrow = 168, Lamp
      }

      static char[] table = DefaultTable();

      /// <summary>
      /// The table in use until the interpreter sends its own: every code its own character, but
      /// the APL symbols of I at their positions.
      /// </summary>
      static char[] DefaultTable() {
         char[] t = new char[256];
         for (int i = 0; i < 256; i++)
            t[i] = (char)i;
         I[] at = { I.LeftArrow, I.QuadCreateInstance, I.Omega, I.QuadObject, I.Times, I.Divide, I.LessOrEqual,
            I.GreaterOrEqual, I.NotEqual, I.Or, I.And, I.Membership, I.LampString, I.RightArrow, I.Lamp };
         string symbols = "←⍴⍵⎕×÷≤≥≠∨∧⊂⍝⋄∇";
         for (int k = 0; k < at.Length; k++)
            t[(int)at[k]] = symbols[k];
         return t;
      }

      public static void SetUnicodeTable(char[] u) {
         table = u;
      }

      public static char ToUnicode(byte b) {
         return table[b];
      }

      public static char U(I i) {
         return table[(int)i];
      }

      /// <summary>
      /// The interpreter's atomic vector indexed at the position: with quadIO, origin-free
      /// (offset by the index origin); else for origin 0.
      /// </summary>
      public static string Indexed(I i, bool quadIO) {
         return U(I.QuadObject) + "AV[" + (quadIO ? U(I.QuadObject) + "IO+" : "") + (int)i + "]";
      }

      public static void Write(TextWriter w, I i) {
         w.Write(U(i));
      }

      public static void Write(TextWriter w, string s) {
         w.Write(s);
      }

      public static void WriteLine(TextWriter w, I i) {
         w.WriteLine(U(i));
      }

      public static void WriteLine(TextWriter w, string s) {
         w.WriteLine(s);
      }
   }
}
