using System;
using System.IO;

namespace TelsalinNet {
   /// <summary>
   /// The interpreter's table of 256 characters: a one-byte character code to Unicode.
   /// </summary>
   public class AV {
      /// <summary>
      /// Named positions in the table.
      /// </summary>
      public enum I {
         Nul = 0, Tab = 9, Lf = 10, Cr = 13,
         And, Caret, CircleBar, Comma, Delta, DeltaUnderbar, Divide, Equal, GreaterOrEqual, Lamp,
         LampString, LeftAngle, LeftArrow, LessOrEqual, Membership, Minus, NotEqual, Omega, Or,
         Plus, Quad, QuadCreateInstance, QuadObject, QuadQuote, Quote, Residue, RightAngle,
         RightArrow, Semicolon, Times, Zero
      }

      static char[] table = DefaultTable();

      static char[] DefaultTable() {
         char[] t = new char[256];
         for (int i = 0; i < 256; i++)
            t[i] = (char)i;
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

      public static string Indexed(I i, bool quadIO) {
         throw new NotImplementedException();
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
