/*
 * Checks the APL text that TelsalinCodeProvider writes for compile units, namespaces, types,
 * members, statements and expressions, against exact strings or fragments. Every test goes through
 * Gen, which builds a new provider and default options for each call and collects what is written
 * in a StringWriter, so no assertion sees output left from another. Expr, Stmt and Member wrap the
 * provider's three generation calls. V, P and Op only shorten the building of CodeDom trees.
 * Expected strings pin newlines, spacing and parentheses exactly, so any change to the generator's
 * layout fails here.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using Telsalin.Compiler;
using Xunit;

public class GeneratorTests {
   /// <summary>
   /// Runs one generation call against a provider that has generated nothing before and returns
   /// everything it wrote.
   /// </summary>
   static string Gen(Action<CodeDomProvider, TextWriter, CodeGeneratorOptions> call) {
      StringWriter w = new StringWriter();
      call(new TelsalinCodeProvider(), w, new CodeGeneratorOptions());
      return w.ToString();
   }

   static string Expr(CodeExpression e) {
      return Gen((p, w, o) => p.GenerateCodeFromExpression(e, w, o));
   }

   static string Stmt(CodeStatement s) {
      return Gen((p, w, o) => p.GenerateCodeFromStatement(s, w, o));
   }

   static string Member(CodeTypeMember m) {
      return Gen((p, w, o) => p.GenerateCodeFromMember(m, w, o));
   }

   static CodeVariableReferenceExpression V(string name) {
      return new CodeVariableReferenceExpression(name);
   }

   static CodePrimitiveExpression P(object value) {
      return new CodePrimitiveExpression(value);
   }

   /// <summary>
   /// Nesting Op calls builds trees whose grouping the tests then read back from the parentheses in
   /// the output.
   /// </summary>
   static CodeBinaryOperatorExpression Op(CodeExpression l, CodeBinaryOperatorType op, CodeExpression r) {
      return new CodeBinaryOperatorExpression(l, op, r);
   }

   [Fact]
   public void ACompileUnitBecomesANamespaceWithItsUsingsAndClass() {
      CodeNamespace ns = new CodeNamespace("Shapes");
      ns.Imports.Add(new CodeNamespaceImport("System.Collections"));
      CodeTypeDeclaration c = new CodeTypeDeclaration("Counter");
      c.BaseTypes.Add("Base");
      c.Members.Add(new CodeMemberField(typeof(int), "count"));
      ns.Types.Add(c);
      CodeCompileUnit unit = new CodeCompileUnit();
      unit.Namespaces.Add(ns);
      // Generates the whole compile unit. The asserts below check, in turn, the header comment,
      // the namespace with its usings, the class line with base and access, the field, and the
      // closing keywords.
      string apl = Gen((p, w, o) => p.GenerateCodeFromCompileUnit(unit, w, o));
      Assert.StartsWith("⍝---", apl);
      // Three fixed usings, the comma one, System and Telsalin, come first, each on its own line,
      // and the namespace's declared import follows them.
      Assert.Contains("\n:Namespace Shapes\n:Using ,\n:Using System\n:Using Telsalin\n:Using System.Collections\n", apl);
      Assert.Contains("\n:Class Counter : Base\n:Access public\n", apl);
      // A field given no attributes comes out as private final, with the type's full .NET name and
      // 0 as its initial value for an Int32; the two spaces after final are part of the expected
      // text.
      Assert.Contains(":Field private final  System.Int32 count←0", apl);
      Assert.EndsWith(":EndClass \n:EndNamespace\n", apl);
      // Once trimmed, the namespace-only output equals the compile-unit output, so the leading
      // ⍝--- line also comes from namespace generation and only the surrounding whitespace may
      // differ.
      Assert.Equal(Gen((p, w, o) => p.GenerateCodeFromNamespace(ns, w, o)).Trim(), apl.Trim());
      Assert.Contains(":Class Counter", Gen((p, w, o) => p.GenerateCodeFromType(c, w, o)));
      // Outside generation, identifiers come back as they are.
      Assert.Equal("Counter", new TelsalinCodeProvider().CreateEscapedIdentifier("Counter"));
      Assert.Equal("Counter", new TelsalinCodeProvider().CreateValidIdentifier("Counter"));
   }

   [Fact]
   public void StringLiteralsAreEachOneCharacterExpression() {
      // The whole string goes in single quotes, and a single quote inside it is doubled, while
      // double quotes pass through as they are.
      Assert.Equal("'it''s \"so\"'", Expr(P("it's \"so\"")));
      // A newline cannot sit inside quotes, so the string is cut at it and the pieces are joined
      // with commas around the ⎕AV item shown: 'a', the newline item, then 'b'.
      Assert.Equal("'a',⎕AV[⎕IO+10],'b'", Expr(P("a\nb")));
      Assert.Equal("''", Expr(P("")));
      // The empty string stays as ''. A one-character string is ravelled with a comma and put in
      // parentheses, so that it is a one-item vector and not a scalar.
      Assert.Equal("(,'x')", Expr(P("x")));
      // A backslash is not an escape in the output: the single backslash of the C# value comes out
      // as one backslash.
      Assert.Equal("'c:\\d'", Expr(P("c:\\d")));
   }

   [Fact]
   public void OtherLiteralsAndNull() {
      // Booleans become 1 and 0, and numbers print in plain form with an ASCII minus sign. Null
      // becomes an empty namespace made with ⎕NS''.
      Assert.Equal("1", Expr(P(true)));
      Assert.Equal("0", Expr(P(false)));
      Assert.Equal("-42", Expr(P(-42)));
      Assert.Equal("2.5", Expr(P(2.5)));
      Assert.Equal("(⎕NS'')", Expr(P(null)));
   }

   [Fact]
   public void OperatorsAreParenthesisedAPLFunctions() {
      CodeExpression a = V("a"), b = V("b");
      // Each operator application gets its own parentheses, so the nesting of the CodeDom tree
      // decides grouping and APL's right-to-left evaluation does not. Comparison and logic
      // operators map to ≤ ≠ ≥ ∧ ∨.
      Assert.Equal("((a≤b)∧((a≠b)∨(a≥b)))", Expr(Op(Op(a, CodeBinaryOperatorType.LessThanOrEqual, b), CodeBinaryOperatorType.BooleanAnd,
         Op(Op(a, CodeBinaryOperatorType.IdentityInequality, b), CodeBinaryOperatorType.BooleanOr, Op(a, CodeBinaryOperatorType.GreaterThanOrEqual, b)))));
      Assert.Equal("((a×b)÷(a-b))", Expr(Op(Op(a, CodeBinaryOperatorType.Multiply, b), CodeBinaryOperatorType.Divide, Op(a, CodeBinaryOperatorType.Subtract, b))));
      // BitwiseAnd maps to ^, and BitwiseOr maps to ∨, the same symbol that BooleanOr gets above.
      Assert.Equal("((a^b)+(a∨b))", Expr(Op(Op(a, CodeBinaryOperatorType.BitwiseAnd, b), CodeBinaryOperatorType.Add, Op(a, CodeBinaryOperatorType.BitwiseOr, b))));
      // Modulus maps to |, and ValueEquality and LessThan map to = and <.
      Assert.Equal("((a|b)=(a<b))", Expr(Op(Op(a, CodeBinaryOperatorType.Modulus, b), CodeBinaryOperatorType.ValueEquality, Op(a, CodeBinaryOperatorType.LessThan, b))));
   }

   [Fact]
   public void ReferencesCallsAndCreations() {
      CodeThisReferenceExpression me = new CodeThisReferenceExpression();
      Assert.Equal("⎕THIS", Expr(me));
      // A field of ⎕THIS is written as the bare field name, while a property of another object
      // keeps its dotted target.
      Assert.Equal("f", Expr(new CodeFieldReferenceExpression(me, "f")));
      Assert.Equal("o.P", Expr(new CodePropertyReferenceExpression(V("o"), "P")));
      Assert.Equal("⎕BASE", Expr(new CodeBaseReferenceExpression()));
      // A single string argument is enclosed with ⊂ so that it arrives as one item. With two or
      // more arguments, each one is parenthesised and they are placed side by side, giving
      // o.M(1)(v).
      Assert.Equal("o.M⊂'ab'", Expr(new CodeMethodInvokeExpression(V("o"), "M", P("ab"))));
      Assert.Equal("o.M(1)(v)", Expr(new CodeMethodInvokeExpression(V("o"), "M", P(1), V("v"))));
      // Object creation uses ⎕new and is wrapped in parentheses. One string argument is enclosed,
      // and several arguments are grouped in an extra outer pair of parentheses.
      Assert.Equal("(⎕new T)", Expr(new CodeObjectCreateExpression("T")));
      Assert.Equal("(⎕new T(⊂('ab')))", Expr(new CodeObjectCreateExpression("T", P("ab"))));
      Assert.Equal("(⎕new T((1)(2)))", Expr(new CodeObjectCreateExpression("T", P(1), P(2))));
      // A delegate becomes ⎕OR of the quoted method name; neither the delegate type nor the ⎕THIS
      // target appears in the text.
      Assert.Equal("⎕OR 'F'", Expr(new CodeDelegateCreateExpression(new CodeTypeReference("D"), me, "F")));
      // A cast to String is written with ⎕DR and the type name, while a cast to Int32 leaves the
      // expression untouched.
      Assert.Equal("(System.String ⎕DR v)", Expr(new CodeCastExpression(typeof(string), V("v"))));
      Assert.Equal("v", Expr(new CodeCastExpression(typeof(int), V("v"))));
   }

   [Fact]
   public void ArraysAreMadeAndIndexedFromTheIndexOrigin() {
      // Array creation reshapes 0 to the given length, so a new Int32 array of size 5 starts as
      // five zeros.
      Assert.Equal("5⍴0", Expr(new CodeArrayCreateExpression(typeof(int), 5)));
      // Each index is added to ⎕IO, so the zero-based CodeDom indices work under either index
      // origin. The two indices are separated by a semicolon.
      Assert.Equal("v[⎕IO+i;⎕IO+2]", Expr(new CodeArrayIndexerExpression(V("v"), V("i"), P(2))));
      // An indexer access chooses at run time between bracket indexing and calling Item, depending
      // on whether ⎕WX is 3.
      Assert.Equal("v.({3=⎕WX:Item[⍵] ⋄ Item ⍵}k)", Expr(new CodeIndexerExpression(V("v"), V("k"))));
   }

   [Fact]
   public void Statements() {
      // An assignment ends with a newline, and its value keeps the parentheses of the operator.
      Assert.Equal("x←(x+1)\n", Stmt(new CodeAssignStatement(V("x"), Op(V("x"), CodeBinaryOperatorType.Add, P(1)))));
      // Storing a string into an array item encloses it with ⊂, so the whole string fills that one
      // item.
      Assert.Equal("v[⎕IO+0]←⊂'ab'\n", Stmt(new CodeAssignStatement(new CodeArrayIndexerExpression(V("v"), P(0)), P("ab"))));
      // A return with a value assigns r, the result name that method headers declare, and a bare
      // return becomes :Return. Neither of these ends with a newline.
      Assert.Equal("r←x", Stmt(new CodeMethodReturnStatement(V("x"))));
      Assert.Equal(":Return", Stmt(new CodeMethodReturnStatement()));
      // A comment becomes a ⍝ line. An expression statement is the bare expression, here a call
      // with no arguments and no trailing newline.
      Assert.Equal("⍝ note\n", Stmt(new CodeCommentStatement("note")));
      Assert.Equal("o.Go", Stmt(new CodeExpressionStatement(new CodeMethodInvokeExpression(V("o"), "Go"))));
      // Generated alone, a declaration keeps a leading semicolon and the type name. Inside a
      // method or an :If the same statement comes out as a plain assignment, as the later tests
      // show.
      Assert.Equal(";System.Int32 i←0\n", Stmt(new CodeVariableDeclarationStatement(typeof(int), "i", P(0))));
   }

   [Fact]
   public void ConditionsAndLoops() {
      CodeStatement init = new CodeVariableDeclarationStatement(typeof(int), "i", P(0));
      CodeStatement next = new CodeAssignStatement(V("i"), Op(V("i"), CodeBinaryOperatorType.Add, P(1)));
      CodeStatement loop = new CodeIterationStatement(init, Op(V("i"), CodeBinaryOperatorType.LessThan, P(3)), next,
         new CodeAssignStatement(V("s"), V("i")));
      // A for loop becomes its initialiser, then a :While on the condition, with the body followed
      // by the increment inside the loop, and blank lines between the parts.
      Assert.Equal(";System.Int32 i←0\n\n:While (i<3)\ns←i\n\ni←(i+1)\n:EndWhile\n", Stmt(loop));
      // Inside :If each branch is indented four spaces, and the loop's declaration loses its
      // semicolon and type, leaving i←0, unlike the same loop generated on its own.
      string apl = Stmt(new CodeConditionStatement(V("c"), new[] { loop }, new[] { next }));
      Assert.Equal(":If c\n    i←0\n    \n    :While (i<3)\n    s←i\n    \n    i←(i+1)\n    :EndWhile\n    \n"
         + ":Else\n    i←(i+1)\n    \n:EndIf\n", apl);
      // With no false statements, the :Else line is left out completely.
      Assert.DoesNotContain(":Else", Stmt(new CodeConditionStatement(V("c"), next)));
   }

   [Fact]
   public void AMethodDeclaresItsLocalsAndBindsItsArguments() {
      CodeMemberMethod m = new CodeMemberMethod { Name = "Add", ReturnType = new CodeTypeReference(typeof(int)), Attributes = MemberAttributes.Public | MemberAttributes.Static };
      m.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "n"));
      m.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "s"));
      m.Statements.Add(new CodeVariableDeclarationStatement(typeof(int), "t", P(1)));
      m.Statements.Add(new CodeMethodReturnStatement(V("t")));
      string apl = Member(m);
      // The header makes the result r optional with braces and takes all arguments as one args.
      // Its locals are ⎕IO and ⎕ML, then the declared local t, then the parameters n and s.
      Assert.Contains("∇ {r}←Add args;⎕IO;⎕ML;t;n;s\n⍝ Automatically generated function. Do not modify.\n", apl);
      // :Signature carries the .NET return and parameter types, and Public together with Static
      // becomes :Access public shared.
      Assert.Contains(":Signature System.Int32←Add System.Int32 n,System.String s\n:Access public shared \n", apl);
      // The parameters are unpacked from args by strand assignment before the body runs. The
      // return of t becomes r←t, and ∇ closes the function.
      Assert.Contains("n s ←args\nt←1\nr←t\n∇\n", apl);
      // A method with no parameters, locals or return type gets neither r nor args, only the ⎕IO
      // and ⎕ML locals, and its text begins with a newline.
      Assert.StartsWith("\n∇M;⎕IO;⎕ML\n", Member(new CodeMemberMethod { Name = "M" }));
   }

   [Fact]
   public void PropertiesConstructorsAndFields() {
      CodeMemberProperty p = new CodeMemberProperty { Name = "P", Type = new CodeTypeReference(typeof(int)), Attributes = MemberAttributes.Public };
      p.GetStatements.Add(new CodeMethodReturnStatement(V("f")));
      p.SetStatements.Add(new CodeAssignStatement(V("f"), new CodePropertySetValueReferenceExpression()));
      string apl = Member(p);
      // A property becomes a get_ function that returns r and a set_ function that takes args,
      // each tied to the property by its own :Implements line.
      Assert.Contains("∇ r←get_P;⎕IO;⎕ML\n", apl);
      Assert.Contains(":Implements PropertyGet P\n", apl);
      Assert.Contains("∇set_P args;⎕IO;⎕ML;value\n", apl);
      Assert.Contains(":Implements PropertySet P\n", apl);
      Assert.Contains(":Signature set_P System.Int32 value\n", apl);
      // The setter copies args.NewValue into the local value, which is how the property-set value
      // reference is written.
      Assert.Contains("value←args.NewValue\nf←value\n", apl);

      CodeConstructor c = new CodeConstructor { Attributes = MemberAttributes.Public };
      c.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "x"));
      c.BaseConstructorArgs.Add(V("x"));
      apl = Member(c);
      // A constructor is a function named Constructor. Its base-constructor arguments appear after
      // :Base on the :Implements line, and its parameter is unpacked from args as a method's would
      // be.
      Assert.Contains("∇Constructor args;⎕IO;⎕ML;x\n", apl);
      Assert.Contains(":Implements Constructor :Base (x)\n", apl);
      Assert.Contains("x ←args\n", apl);

      // Public with Final shows as public final, and an Int32 field with no initialiser still gets
      // ←0.
      Assert.Contains(":Field public final  System.Int32 n←0", Member(new CodeMemberField(typeof(int), "n") { Attributes = MemberAttributes.Public | MemberAttributes.Final }));
      // A String field with no initialiser ends without any ← part, while one that has an initial
      // string takes it in quotes.
      Assert.EndsWith(":Field private final  System.String s", Member(new CodeMemberField(typeof(string), "s")));
      Assert.EndsWith(":Field private final  System.String s←'vw'", Member(new CodeMemberField(typeof(string), "s") { InitExpression = P("vw") }));
   }
}
