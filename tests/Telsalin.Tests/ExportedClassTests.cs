/*
 * Runs Exported.exe and other programs as child processes under mono, either from the test bin
 * folder or from a fresh temporary folder. It compares their output, exit code and loader trace.
 * Run sets the working directory to that folder and limits PATH to /usr/bin and /bin, so the
 * runtime library can only come from the folder itself. Isolated fills a folder with the program
 * files and runs CalcWs.exe there before the isolation tests use it.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.CSharp;
using Stubs;
using Xunit;

/// <summary>
/// The plain program of examples/Exported uses the exported class Calc, whose class starts
/// the runtime stand-in inside it; each run is a child process under Mono.
/// </summary>
public class ExportedClassTests {
   static readonly string bin = Path.GetDirectoryName(typeof(Interpreter).Assembly.Location);

   /// <summary>
   /// Expected output of every successful run; the last line shows the interpreter error from
   /// Div(1, 0) arriving as a TelsalinException.
   /// </summary>
   const string Output = "Start = 42\nAdd(2, 3) = 5\nStart = 7\nDiv(1, 0): TelsalinException: interpreter error 11 in Div\n";

   /// <summary>Runs the program in dir (the current folder, where the runtime is looked for first),
   /// with a PATH that doesn't hold the runtime; gives its exit code, output and error output.</summary>
   static Tuple<int, string, string> Run(string dir, string exe, string args = "", bool ldDebug = false) {
      ProcessStartInfo si = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, exe) + "\" " + args) {
         UseShellExecute = false, WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
      // The limited PATH doesn't hold the runtime, so only the working folder can supply it.
      si.EnvironmentVariables["PATH"] = "/usr/bin:/bin";
      // LD_DEBUG=files makes the dynamic loader log each library it initializes to standard error,
      // which the isolation test matches.
      if (ldDebug)
         si.EnvironmentVariables["LD_DEBUG"] = "files";
      Process p = Process.Start(si);
      // Error output is read asynchronously while standard output is read to the end, so a child
      // filling one pipe can't stall on the other.
      var e = p.StandardError.ReadToEndAsync();
      string o = p.StandardOutput.ReadToEnd();
      p.WaitForExit();
      // Carriage returns are removed so the expected text can use only \n.
      return Tuple.Create(p.ExitCode, o.Replace("\r", ""), e.Result);
   }

   [Fact]
   public void APlainProgramMakesAnInstanceCallsAndUsesAField() {
      Tuple<int, string, string> r = Run(bin, "Exported.exe");
      Assert.Equal(Output, r.Item2);
      Assert.Equal(0, r.Item1);
   }

   /// <summary>A new folder with the program, the runtime and Calc.dll exported isolated.</summary>
   static string Isolated() {
      string dir = Path.Combine(Path.GetTempPath(), "isolated" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      // Calc.dll is not copied; CalcWs.exe is run in the folder with arguments . and 1 and has to
      // exit with 0.
      foreach (string f in new[] { "Exported.exe", "CalcWs.exe", "Interpreter.dll", "Telsalin.dll", "Telsalin.dll.config", "libtelsalin_win32.so", "telsalin110.dll" })
         File.Copy(Path.Combine(bin, f), Path.Combine(dir, f));
      Assert.Equal(0, Run(dir, "CalcWs.exe", ". 1").Item1);
      return dir;
   }

   [Fact]
   public void IsolatedTheRuntimeIsLoadedFromAPrivateCopyAndOldCopiesAreDeleted() {
      string dir = Isolated();
      // Leftover file named in the private-copy pattern, which has to be gone after the run.
      File.WriteAllText(Path.Combine(dir, "1_ad_1telsalin110.dll"), "old");
      Tuple<int, string, string> r = Run(dir, "Exported.exe", "", true);
      Assert.Equal(Output, r.Item2);
      // The loader trace shows the runtime started from a numbered private copy in dir and not
      // from telsalin110.dll itself.
      Assert.Matches("calling init: " + Regex.Escape(dir) + "/[0-9]+_ad_[0-9]+telsalin110.dll", r.Item3);
      Assert.DoesNotContain("calling init: " + Path.Combine(dir, "telsalin110.dll"), r.Item3);
      // Only the shipped file remains, so both the old copy and the one made for this run were
      // deleted.
      Assert.Equal(new[] { "telsalin110.dll" }, Directory.GetFiles(dir, "*telsalin110*").Select(Path.GetFileName));
      Directory.Delete(dir, true);
   }

   [Fact]
   public void IsolatedEachAppDomainOfOneProgramHasAnInterpreterOfItsOwn() {
      string dir = Isolated();
      // Each domain loads Calc on its own and stores Add's result in its own domain data.
      const string program = @"using System; using System.Reflection;
         static class Domains {
            static void Add() {
               Type calc = Assembly.Load(""Calc"").GetType(""Calc"");
               AppDomain.CurrentDomain.SetData(""sum"", calc.GetMethod(""Add"").Invoke(Activator.CreateInstance(calc), new object[] { 2, 3 }));
            }
            static void Main() {
               foreach (string name in new[] { ""first"", ""second"" }) {
                  AppDomain d = AppDomain.CreateDomain(name);
                  d.DoCallBack(Add);
                  Console.WriteLine(name + "" "" + d.GetData(""sum""));
               }
            }
         }";
      CompilerResults c = new CSharpCodeProvider().CompileAssemblyFromSource(
         new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(dir, "Domains.exe") }, program);
      Assert.Empty(c.Errors);
      Tuple<int, string, string> r = Run(dir, "Domains.exe");
      // Both domains print 5, so each had a working interpreter.
      Assert.Equal("first 5\nsecond 5\n", r.Item2);
      Assert.Equal(0, r.Item1);
      Directory.Delete(dir, true);
   }

   [Fact]
   public void WithNoRuntimeAlongThePathTheClassCannotStart() {
      string dir = Path.Combine(Path.GetTempPath(), "noruntime" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      // telsalin110.dll is not copied and is not on PATH, so Calc can't load it.
      foreach (string f in new[] { "Exported.exe", "Calc.dll", "Telsalin.dll", "Telsalin.dll.config", "libtelsalin_win32.so" })
         File.Copy(Path.Combine(bin, f), Path.Combine(dir, f));
      Tuple<int, string, string> r = Run(dir, "Exported.exe");
      Assert.NotEqual(0, r.Item1);
      Assert.Contains("TelsalinLoadException: telsalin110.dll", r.Item3);
      Directory.Delete(dir, true);
   }
}
