// Builds a CodeDom tree, prints the APL source that the Telsalin code provider generates for it,
// then compiles the tree through the provider and prints the class and public members of the
// assembly it gets (constructor, methods, property), or the errors.
using System;
using System.CodeDom;
using System.Collections;
using System.Reflection;
using System.CodeDom.Compiler;
using Telsalin.Compiler;

class Program {
   static void Main() {
      CodeNamespace ns = new CodeNamespace("Shapes");
      ns.Imports.Add(new CodeNamespaceImport("System.Collections"));

      CodeTypeDeclaration c = new CodeTypeDeclaration("Counter");
      ns.Types.Add(c);
      c.Members.Add(new CodeMemberField(typeof(int), "count") { Attributes = MemberAttributes.Private });

      CodeMemberProperty p = new CodeMemberProperty { Name = "Count", Type = new CodeTypeReference(typeof(int)), Attributes = MemberAttributes.Public };
      // The one field reference this.count is placed in the getter, the setter, the constructor,
      // the else branch of Add and its return, so all of them read and write the same private
      // field.
      CodeFieldReferenceExpression count = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "count");
      p.GetStatements.Add(new CodeMethodReturnStatement(count));
      p.SetStatements.Add(new CodeAssignStatement(count, new CodePropertySetValueReferenceExpression()));
      c.Members.Add(p);

      // The public constructor takes start and stores it in count, so new Counter(5) begins with
      // Count equal to 5.
      CodeConstructor ctor = new CodeConstructor { Attributes = MemberAttributes.Public };
      ctor.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "start"));
      ctor.Statements.Add(new CodeAssignStatement(count, new CodeArgumentReferenceExpression("start")));
      c.Members.Add(ctor);

      // Public with Final makes Add a non-virtual method; it takes n and label and returns the
      // count after the update.
      CodeMemberMethod m = new CodeMemberMethod { Name = "Add", ReturnType = new CodeTypeReference(typeof(int)), Attributes = MemberAttributes.Public | MemberAttributes.Final };
      m.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "n"));
      m.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "label"));
      CodeVariableReferenceExpression i = new CodeVariableReferenceExpression("i");
      CodeVariableReferenceExpression squares = new CodeVariableReferenceExpression("squares");
      CodeArgumentReferenceExpression n = new CodeArgumentReferenceExpression("n");
      m.Statements.Add(new CodeCommentStatement("add n to the count, keeping the squares"));
      // squares is a ten-element int array, so it starts as ten zeros; log is a new ArrayList; i
      // is declared with no initial value, which the loop then sets to 0.
      m.Statements.Add(new CodeVariableDeclarationStatement(typeof(int[]), "squares",
         new CodeArrayCreateExpression(typeof(int), 10)));
      m.Statements.Add(new CodeVariableDeclarationStatement(typeof(ArrayList), "log",
         new CodeObjectCreateExpression(typeof(ArrayList))));
      m.Statements.Add(new CodeVariableDeclarationStatement(typeof(int), "i"));
      // For i from 0 while i < n, squares[i] becomes i * i, so with n = 4 the array starts 0, 1,
      // 4, 9.
      m.Statements.Add(new CodeIterationStatement(
         new CodeAssignStatement(i, new CodePrimitiveExpression(0)),
         new CodeBinaryOperatorExpression(i, CodeBinaryOperatorType.LessThan, n),
         new CodeAssignStatement(i, new CodeBinaryOperatorExpression(i, CodeBinaryOperatorType.Add, new CodePrimitiveExpression(1))),
         new CodeAssignStatement(new CodeArrayIndexerExpression(squares, i),
            new CodeBinaryOperatorExpression(i, CodeBinaryOperatorType.Multiply, i))));
      // With n > 100 only the string is added to log and count is left unchanged; otherwise count
      // += n, so a count of 5 and Add(3, ...) gives 8.
      m.Statements.Add(new CodeConditionStatement(
         new CodeBinaryOperatorExpression(n, CodeBinaryOperatorType.GreaterThan, new CodePrimitiveExpression(100)),
         new CodeStatement[] { new CodeExpressionStatement(new CodeMethodInvokeExpression(
            new CodeVariableReferenceExpression("log"), "Add", new CodePrimitiveExpression("it's big"))) },
         new CodeStatement[] { new CodeAssignStatement(count, new CodeBinaryOperatorExpression(count, CodeBinaryOperatorType.Add, n)) }));
      // Prints label and squares[2], which is 4 once n is at least 3 and 0 otherwise.
      m.Statements.Add(new CodeExpressionStatement(new CodeMethodInvokeExpression(
         new CodeTypeReferenceExpression(typeof(Console)), "WriteLine",
         new CodeArgumentReferenceExpression("label"), new CodeArrayIndexerExpression(squares, new CodePrimitiveExpression(2)))));
      m.Statements.Add(new CodeMethodReturnStatement(count));
      c.Members.Add(m);

      CodeCompileUnit unit = new CodeCompileUnit();
      unit.Namespaces.Add(ns);
      CodeDomProvider provider = new TelsalinCodeProvider();
      // Prints the generated source first, so the source can still be seen when the compile below
      // fails.
      provider.GenerateCodeFromCompileUnit(unit, Console.Out, new CodeGeneratorOptions());

      Stubs.Compiler.OnPath(new TelsalinCodeGenerator());
      // With GenerateInMemory set, CompiledAssembly gives the loaded assembly without a file path.
      CompilerResults r = provider.CompileAssemblyFromDom(new CompilerParameters { GenerateInMemory = true }, unit);
      foreach (CompilerError e in r.Errors)
         Console.WriteLine(e);
      // Warnings are printed by the loop above but do not stop the listing; only real errors skip
      // it.
      if (!r.Errors.HasErrors)
         foreach (Type t in r.CompiledAssembly.GetTypes()) {
            Console.WriteLine(t);
            // DeclaredOnly leaves out inherited members such as ToString, and the binding flags
            // leave out the private field, so the list has the constructor, Add, the Count
            // property and its get and set accessors.
            foreach (MemberInfo mi in t.GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly))
               Console.WriteLine("   " + mi);
         }
   }
}
