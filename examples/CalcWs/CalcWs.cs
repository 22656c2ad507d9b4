// The interpreter's side of the Exported example: the workspace's functions (.NET callbacks on the
// interpreter stand-in) and its export: `CalcWs folder [isolation]` writes the workspace
// Calc.dws, whose lines name the functions, and builds Calc.dll from it through the emit entries:
// the class Calc with its constructor function Calc, the methods Add and Div (int, int -> int) and
// the field Start (initially 42).
using System;
using System.IO;
using System.Threading;
using Stubs;

namespace Examples {
   public static unsafe class CalcWs {
      static int instances;

      public static Pocket* New(Pocket* left, Pocket* right) {
         return Interpreter.Make(Interlocked.Increment(ref instances));
      }

      public static Pocket* Add(Pocket* left, Pocket* right) {
         object[] a = (object[])Interpreter.Read(right);
         return Interpreter.Make((int)a[0] + (int)a[1]);
      }

      public static Pocket* Div(Pocket* left, Pocket* right) {
         object[] a = (object[])Interpreter.Read(right);
         return Interpreter.Make((int)a[0] / (int)a[1]);
      }

      static void Main(string[] args) {
         Export(args[0], args.Length > 1 ? int.Parse(args[1]) : 0);
      }

      public static void Export(string folder, int isolation) {
         Interpreter apl = new Interpreter();
         apl.Start();
         string ws = Path.GetFullPath(Path.Combine(folder, "Calc.dws"));
         File.WriteAllLines(ws, new[] { "Calc", "Calc Examples.CalcWs.New, CalcWs", "Add Examples.CalcWs.Add, CalcWs", "Div Examples.CalcWs.Div, CalcWs" });
         void* w = apl.Entry<del_NewWorkspace>("NewWorkspace")(ref *apl.Block, Interpreter.Str("Calc"), Interpreter.Str(ws),
            Interpreter.Str(Path.Combine(folder, "Calc.dll")), 0, 0, isolation);
         void* asms = apl.Entry<del_LoadAssemblies>("LoadAssemblies")(ref *apl.Block, null, null, Interpreter.Str("mscorlib.dll"));
         void* c = apl.Entry<del_NewNamespace>("NewNamespace")(ref *apl.Block, w, null, Interpreter.Local(Interpreter.Items(null, 0)), 1,
            Interpreter.Str("Calc"), Interpreter.Str("System.Object"), null, Interpreter.Str(ws), asms, 0);
         foreach (string f in new[] { "Add", "Div" })
            apl.Entry<del_EmitFunction>("EmitFunction")(ref *apl.Block, w, c, Interpreter.Local(Interpreter.Items(null, f, 0,
               (IntPtr)Interpreter.Items((IntPtr)Interpreter.Items("System.Int32", "System.Int32", "a", "System.Int32", "b")))));
         apl.Entry<del_EmitField>("EmitField")(ref *apl.Block, w, c, Interpreter.Local(Interpreter.Items(null, "Start", "System.Int32", (IntPtr)Interpreter.Make(42))), 0);
         apl.Entry<del_FinalizeNamespace>("FinalizeNamespace")(ref *apl.Block, c);
         apl.Entry<del_FinalizeWorkspace>("FinalizeWorkspace")(ref *apl.Block, w, Interpreter.Str("Calc"), null, Interpreter.Str(ws));
      }
   }
}
