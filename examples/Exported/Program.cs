// A plain .NET program that uses the class Calc of an exported assembly (Calc.dll, which the build
// exports with examples/CalcWs): its class starts the interpreter's runtime, found along the PATH
// (or in the current folder), and its methods run the workspace's functions.
using System;

static class Program {
   static int Main() {
      Calc c = new Calc();
      Console.WriteLine("Start = " + c.Start);
      Console.WriteLine("Add(2, 3) = " + c.Add(2, 3));
      c.Start = 7;
      Console.WriteLine("Start = " + c.Start);
      try {
         c.Div(1, 0);
      }
      catch (Exception e) {
         Console.WriteLine("Div(1, 0): " + e.GetType().Name + ": " + e.Message);
      }
      return 0;
   }
}
