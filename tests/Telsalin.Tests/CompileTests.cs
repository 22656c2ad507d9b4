using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using Stubs;
using Telsalin.Compiler;
using Xunit;

public class CompileTests {
   static CompileTests() {
      // The compiler stand-in goes on the PATH under the name the generator runs.
      Compiler.OnPath(new TelsalinCodeGenerator());
      // The generator writes the characters of the table the interpreter gives the bridge.
      new Interpreter().Start();
   }

   /// <summary>
   /// Each call uses a fresh provider, so no state passes between compilations.
   /// </summary>
   static CompilerResults Compile(CompilerParameters p, string source) {
      return new TelsalinCodeProvider().CompileAssemblyFromSource(p, source);
   }

   [Fact]
   public void GeneratedClassCompilesToAnAssemblyWithItsMethods() {
      CodeCompileUnit unit = new CodeCompileUnit();
      CodeNamespace ns = new CodeNamespace("Demo");
      CodeTypeDeclaration cls = new CodeTypeDeclaration("Calc");
      CodeMemberMethod add = new CodeMemberMethod { Name = "Add", ReturnType = new CodeTypeReference(typeof(int)), Attributes = MemberAttributes.Public };
      add.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "a"));
      add.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "b"));
      cls.Members.Add(add);
      cls.Members.Add(new CodeMemberMethod { Name = "Reset", Attributes = MemberAttributes.Public });
      ns.Types.Add(cls);
      unit.Namespaces.Add(ns);
      StringWriter source = new StringWriter();
      new TelsalinCodeProvider().GenerateCodeFromCompileUnit(unit, source, new CodeGeneratorOptions());

      // In memory the assembly comes back through CompiledAssembly, with Add keeping its int
      // return and its (int, string) parameters.
      CompilerResults inMemory = Compile(new CompilerParameters { GenerateInMemory = true }, source.ToString());
      Assert.Empty(inMemory.Errors);
      MethodInfo m = inMemory.CompiledAssembly.GetType("Demo.Calc").GetMethod("Add");
      Assert.Equal(typeof(int), m.ReturnType);
      Assert.Equal(new[] { typeof(int), typeof(string) }, Array.ConvertAll(m.GetParameters(), q => q.ParameterType));
      Assert.NotNull(inMemory.CompiledAssembly.GetType("Demo.Calc").GetMethod("Reset"));

      // Default parameters write the assembly to disk, and it is loaded from PathToAssembly.
      CompilerResults onDisk = Compile(new CompilerParameters(), source.ToString());
      Assert.Empty(onDisk.Errors);
      Assert.NotNull(Assembly.LoadFile(onDisk.PathToAssembly).GetType("Demo.Calc").GetMethod("Add"));
   }

   [Fact]
   public void FaultGivesItsFileLineNumberAndTextAndNoAssembly() {
      CompilerParameters p = new CompilerParameters { GenerateInMemory = true };
      CompilerResults r = Compile(p, ":Class A\n:EndClass\n:EndClass\n");
      Assert.Equal(1, r.NativeCompilerReturnValue);
      Assert.Single(r.Errors);
      CompilerError e = r.Errors[0];
      Assert.EndsWith(".apl", e.FileName);
      Assert.Equal(3, e.Line);
      Assert.Equal("2", e.ErrorNumber);
      // The text, including its leading space, is checked as the compiler gives it.
      Assert.Equal(" :EndClass with no :Class", e.ErrorText);
      Assert.False(e.IsWarning);
      // After the failure, the output named in the parameters must not exist.
      Assert.False(File.Exists(p.OutputAssembly));
   }

   [Fact]
   public void DomSnippetNamingAWorkspaceCompilesThatFile() {
      string ws = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".DWS");
      // The workspace holds a bad line and the snippet is valid, so an error naming the workspace
      // shows that the file was compiled in place of the snippet.
      File.WriteAllText(ws, ":Bogus\n");
      try {
         CodeSnippetCompileUnit unit = new CodeSnippetCompileUnit(":Class A\n:EndClass") { LinePragma = new CodeLinePragma(ws, 1) };
         CompilerResults r = new TelsalinCodeProvider().CreateCompiler().CompileAssemblyFromDom(new CompilerParameters(), unit);
         Assert.Single(r.Errors);
         Assert.Equal(ws, r.Errors[0].FileName);
      }
      finally {
         File.Delete(ws);
      }
   }
}
