// Part of the interpreter stand-in: the interpreter's functions that the bridge runs (events,
// delegates, exported classes), registered by the stand-in's user as .NET callbacks that take
// and give pockets, and the session's output.
using System;
using System.Collections.Generic;
using System.Text;

namespace Stubs {
   public unsafe partial class Interpreter {
      /// <summary>
      /// An interpreter function: left is null when it is called monadically, both are null
      /// when niladically; it gives its result (null for none).
      /// </summary>
      public delegate Pocket* Function(Pocket* left, Pocket* right);

      /// <summary>
      /// The interpreter's error number for a function that fails, and for one it doesn't know.
      /// </summary>
      public const int DomainError = 11, ValueError = 6;

      readonly Dictionary<string, Function> functions = new Dictionary<string, Function>();

      /// <summary>
      /// What the session has shown.
      /// </summary>
      public readonly StringBuilder Session = new StringBuilder();

      public void Define(string name, Function f) {
         lock (functions)
            functions[name] = f;
      }

      /// <summary>
      /// A function as the interpreter passes it for a value: a pocket whose type cell is 3 and
      /// whose word 3 is the address of its name, a character vector.
      /// </summary>
      public static Pocket* FunctionPocket(string name) {
         Pocket* p = GetPocket(4);
         p[2].word = 3;
         p[3].word = (int)Make(name);
         return p;
      }

      int CallFunction(sbyte* name, Pocket* left, Pocket* right, LOCALP* result) {
         Function f;
         lock (functions)
            if (!functions.TryGetValue(new string(name), out f))
               return ValueError;
         try {
            result->lp = f(left, right);
            return 0;
         }
         catch (Exception) {
            return DomainError;
         }
      }

      void Output(ushort* text, int length) {
         lock (Session)
            Session.Append(new string((char*)text, 0, length));
      }
   }
}
