// Part of the interpreter stand-in: the interpreter's side of the bridge's entry table.
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace Stubs {
   public unsafe partial class Interpreter {
      /// <summary>
      /// The entry table that InitBridge gave: one function pointer per field of
      /// delegates_DotNetFns, in field order.
      /// </summary>
      public int Thunks;

      /// <summary>
      /// The handle of the AppDomain that InitBridge made when given a domain name, for BinAppDomain.
      /// </summary>
      public void* Domain;

      static readonly FieldInfo[] EntryFields = typeof(ToTelsalinDelegates.delegates_DotNetFns).GetFields();

      /// <summary>
      /// Starts the bridge through its entry, as the interpreter does when it loads it; with a
      /// domain name, in an AppDomain of that name.
      /// </summary>
      public int Start(string domain = null) {
         void* d = null;
         Thunks = Module1.InitBridge((int)Block, domain == null ? null : Str(domain), &d);
         Domain = d;
         SendUnicodeTable();
         return Thunks;
      }

      void SendUnicodeTable() {
         fixed (char* t = Table)
            Entry<del_SetUnicodeTable>("SetUnicodeTable")((ushort*)t);
      }

      /// <summary>
      /// The entry of that name, callable as its del_ type: a native call through its function
      /// pointer, as the interpreter makes it (so it also reaches a table made in another domain).
      /// </summary>
      public T Entry<T>(string name) where T : class {
         int i = Array.FindIndex(EntryFields, f => f.Name == name);
         if (i < 0)
            throw new ArgumentException("no such entry: " + name);
         IntPtr fp = ((IntPtr*)(uint)Thunks)[i];
         MethodInfo invoke = typeof(T).GetMethod("Invoke");
         Type[] ps = Array.ConvertAll(invoke.GetParameters(), p => p.ParameterType);
         DynamicMethod dm = new DynamicMethod(name, invoke.ReturnType, ps, typeof(Interpreter).Module, true);
         ILGenerator il = dm.GetILGenerator();
         for (int a = 0; a < ps.Length; a++) {
            il.Emit(OpCodes.Ldarg, (short)a);
            if (ps[a].IsByRef)
               il.Emit(OpCodes.Conv_U);
         }
         il.Emit(OpCodes.Ldc_I8, (long)fp);
         il.Emit(OpCodes.Conv_I);
         il.EmitCalli(OpCodes.Calli, CallingConvention.StdCall, invoke.ReturnType,
            Array.ConvertAll(ps, p => p.IsByRef ? typeof(IntPtr) : p));
         il.Emit(OpCodes.Ret);
         return (T)(object)dm.CreateDelegate(typeof(T));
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
