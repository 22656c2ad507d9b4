// Part of the interpreter stand-in: the interpreter as the runtime (stubs/runtime) starts it inside
// a program that uses an exported class, and the workspace it is handed. A workspace is lines of
// text: a class's name alone, whose index is its line's number, or a function's name and the .NET
// callback that is that function, a static method of the Function form named by its type and
// method ("Add Examples.CalcWs.Add, CalcWs": the type's name may name its assembly after a comma).
using System;
using System.Collections.Generic;
using System.Text;

namespace Stubs {
   public unsafe partial class Interpreter {
      /// <summary>
      /// The interpreter that the runtime started in this domain.
      /// </summary>
      public static Interpreter Runtime;

      readonly Dictionary<string, int> classes = new Dictionary<string, int>();

      /// <summary>
      /// Run by the runtime as it is loaded: an interpreter that takes workspaces, and the bridge
      /// started.
      /// </summary>
      public static void Hosted() {
         Interpreter apl = new Interpreter();
         apl.Block->telsalin->LoadWorkspace = apl.Service(new LoadWorkspaceFn(apl.LoadWorkspace));
         apl.Block->objects->ClassIndex = apl.Service(new ClassIndexFn(apl.ClassIndex));
         apl.Start();
         Runtime = apl;
      }

      int LoadWorkspace(byte* ws, int length, sbyte* wsid, int debug) {
         string[] lines = Encoding.UTF8.GetString(ws, length).Split(new[] { '\n' }, StringSplitOptions.None);
         try {
            for (int i = 0; i < lines.Length; i++) {
               string[] w = lines[i].Trim().Split(new[] { ' ' }, 2);
               if (w[0].Length == 0)
                  continue;
               if (w.Length == 1) {
                  lock (classes)
                     classes[w[0]] = i + 1;
                  continue;
               }
               string[] q = w[1].Split(new[] { ',' }, 2);
               int dot = q[0].LastIndexOf('.');
               Type t = Type.GetType(q[0].Substring(0, dot) + (q.Length > 1 ? "," + q[1] : ""), true);
               Define(w[0], (Function)Delegate.CreateDelegate(typeof(Function), t, q[0].Substring(dot + 1)));
            }
         }
         catch (Exception) {
            return ValueError;
         }
         return 0;
      }

      int ClassIndex(sbyte* name) {
         int i;
         lock (classes)
            return classes.TryGetValue(new string(name), out i) ? i : 0;
      }
   }
}
