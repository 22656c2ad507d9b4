// Part of the interpreter stand-in: the pockets it hands the bridge's emit entries (the layouts
// are those Telsalin/src/Emit.cs gives): nested vectors of names, 32-bit flags and lists.
namespace Stubs {
   public unsafe partial class Interpreter {
      /// <summary>
      /// A 32-bit integer scalar, as the interpreter holds flags.
      /// </summary>
      public static Pocket* Int(int v) {
         Pocket* p = NewArray(Int32, new int[0]);
         *(int*)Data(p) = v;
         return p;
      }

      /// <summary>
      /// A nested vector of these items: a pocket's address (IntPtr), a string, an int (as Int
      /// gives it) or null (the word 0).
      /// </summary>
      public static Pocket* Items(params object[] items) {
         Pocket*[] ps = new Pocket*[items.Length];
         for (int i = 0; i < items.Length; i++)
            ps[i] = items[i] is System.IntPtr ip ? (Pocket*)ip : items[i] is string s ? Make(s) : items[i] is int n ? Int(n) : null;
         return Make(ps);
      }
   }
}
