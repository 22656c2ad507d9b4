// Part of the interpreter stand-in: the interpreter's side of the bridge's entry table.
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Stubs {
   public unsafe partial class Interpreter {
      /// <summary>
      /// The entry table that InitBridge gave: one function pointer per field of
      /// delegates_DotNetFns, in field order.
      /// </summary>
      public int Thunks;

      static readonly FieldInfo[] EntryFields = typeof(ToTelsalinDelegates.delegates_DotNetFns).GetFields();

      /// <summary>
      /// Starts the bridge through its entry, as the interpreter does when it loads it.
      /// </summary>
      public int Start() {
         void* domain = null;
         Thunks = Module1.InitBridge((int)Block, null, &domain);
         Module1_SetUnicodeTable();
         return Thunks;
      }

      void Module1_SetUnicodeTable() {
         fixed (char* t = Table)
            Entry<del_SetUnicodeTable>("SetUnicodeTable")((ushort*)t);
      }

      /// <summary>
      /// The entry of that name, callable as its del_ type.
      /// </summary>
      public T Entry<T>(string name) where T : class {
         int i = Array.FindIndex(EntryFields, f => f.Name == name);
         if (i < 0)
            throw new ArgumentException("no such entry: " + name);
         IntPtr fp = ((IntPtr*)(uint)Thunks)[i];
         return (T)(object)Marshal.GetDelegateForFunctionPointer(fp, typeof(T));
      }

      /// <summary>
      /// A null-terminated one-byte string in the interpreter's memory, as the interpreter passes
      /// names to the bridge.
      /// </summary>
      public static sbyte* Str(string s) {
         byte* b = (byte*)Alloc(s.Length + 1);
         for (int i = 0; i < s.Length; i++)
            b[i] = (byte)s[i];
         return (sbyte*)b;
      }

      /// <summary>
      /// A LOCALP in the interpreter's memory holding the pocket.
      /// </summary>
      public static LOCALP* Local(Pocket* p) {
         LOCALP* lp = (LOCALP*)Alloc(sizeof(LOCALP));
         lp->lp = p;
         return lp;
      }
   }
}
