/*
 * Checks two entries that reach beyond the bridge's data. GetControlHandle should give a Windows
 * Forms control's own window handle and zero for any other object, with the controls made by
 * reflection. ExitApplication should end the whole process with its code; this is tested in a
 * child program compiled at run time and started under mono, so the test process itself keeps
 * running.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using Microsoft.CSharp;
using Stubs;
using Xunit;

public unsafe class ControlAndExitTests {
   // Windows Forms is not referenced by the tests: its controls are made from their type names.
   const string Forms = ", System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";

   [Fact]
   public void GetControlHandleGivesAControlsWindowAndZeroForAnyOtherObject() {
      Interpreter apl = new Interpreter();
      apl.Start();
      del_GetControlHandle get = apl.Entry<del_GetControlHandle>("GetControlHandle");
      // Handle is read through reflection because the tests hold no reference to Windows Forms.
      Func<object, IntPtr> own = c => (IntPtr)c.GetType().GetProperty("Handle").GetValue(c);
      // Both controls are disposed at the end of the block, after their handles are compared.
      using (IDisposable form = (IDisposable)Activator.CreateInstance(Type.GetType("System.Windows.Forms.Form" + Forms, true)))
      using (IDisposable button = (IDisposable)Activator.CreateInstance(Type.GetType("System.Windows.Forms.Button" + Forms, true))) {
         IntPtr f = (IntPtr)get(ref *apl.Block, Module1.SaveObject(form));
         IntPtr b = (IntPtr)get(ref *apl.Block, Module1.SaveObject(button));
         Assert.NotEqual(IntPtr.Zero, f);
         Assert.NotEqual(IntPtr.Zero, b);
         Assert.NotEqual(f, b);
         Assert.Equal(own(form), f);
         Assert.Equal(own(button), b);
      }
      // A string is not a control, so the handle is zero.
      Assert.Equal(IntPtr.Zero, (IntPtr)get(ref *apl.Block, Module1.SaveObject("text")));
   }

   // The child loads Telsalin and the interpreter stand-in, and calls ExitApplication(3) through
   // the entry table, or Module1's ExitApplication(4) when it is given "module".
   const string Child = @"using System; using System.Reflection;
class P {
   static void Main(string[] a) {
      Assembly t = Assembly.LoadFrom(a[0]), i = Assembly.LoadFrom(a[1]);
      if (a.Length > 2)
         t.GetType(""Module1"").GetMethod(""ExitApplication"").Invoke(null, new object[] { 4 });
      object apl = Activator.CreateInstance(i.GetType(""Stubs.Interpreter""));
      apl.GetType().GetMethod(""Start"").Invoke(apl, new object[] { null });
      Delegate exit = (Delegate)apl.GetType().GetMethod(""Entry"").MakeGenericMethod(t.GetType(""del_ExitApplication"")).Invoke(apl, new object[] { ""ExitApplication"" });
      exit.DynamicInvoke(Activator.CreateInstance(t.GetType(""sTelsalinInterfaces"")), 3);
      Environment.Exit(1);
   }
}";

   [Fact]
   public void ExitApplicationEndsTheProcessWithItsCode() {
      // A unique name per run, so runs cannot collide on the file.
      string exe = Path.Combine(Path.GetTempPath(), "telsalin-exit-" + Guid.NewGuid().ToString("N") + ".exe");
      Assert.Empty(new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { OutputAssembly = exe, GenerateExecutable = true }, Child).Errors);
      Func<string, int> run = more => {
         // The child gets the Telsalin and interpreter assembly paths; a non-empty more adds a
         // third argument, which switches it to Module1's own ExitApplication.
         Process p = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" \"{typeof(Module1).Assembly.Location}\" \"{typeof(Interpreter).Assembly.Location}\" {more}") { UseShellExecute = false });
         p.WaitForExit();
         return p.ExitCode;
      };
      // Code 1 would mean the exit call returned and the child reached its own Environment.Exit.
      Assert.Equal(3, run(""));
      Assert.Equal(4, run("module"));
      File.Delete(exe);
   }
}
