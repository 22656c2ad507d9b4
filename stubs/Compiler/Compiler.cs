// Stands in for the interpreter run as a compiler, the host program that the code provider runs
// (under the name its CompilerName gives). It reads the arguments the provider passes (/o:, /e:,
// /r:, /t:, the source files) and the source's structure (:Namespace, :Class, :Field, :Property,
// functions and their :Signature), and builds the assembly through the bridge's emit entries on
// the interpreter stand-in. A source it can't read gives "file(line,column) : error number: text"
// lines in the /e: file, and exit code 1.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using TelsalinNet;

namespace Stubs {
   public unsafe class Compiler {
      /// <summary>
      /// The interpreter's error number for a statement it can't read.
      /// </summary>
      const int SyntaxError = 2;

      /// <summary>
      /// A class of the source: its place, its :Class statement's parts, its :Field statements and
      /// its functions (each the lines from its opening line to its closing one).
      /// </summary>
      class Class {
         public Class Parent;
         public string File, Name, Base, Interfaces;
         public int Line;
         public List<string> Fields = new List<string>();
         public List<string[]> Functions = new List<string[]>();
      }

      static readonly string[] Statements = { "Namespace", "EndNamespace", "Class", "EndClass", "Property",
         "EndProperty", "Field", "Access", "Using", "Signature", "Implements", "Returns", "Scope", "If", "Else",
         "EndIf", "While", "EndWhile" };

      readonly List<string> errors = new List<string>();
      readonly List<Class> classes = new List<Class>();

      static int Main(string[] args) {
         string output = null, errorFile = null, resource = null;
         bool runtime = false;
         List<string> references = new List<string>(), sources = new List<string>();
         foreach (string a in args) {
            Match m = Regex.Match(a, @"^/(\w+)(?::(.*))?$");
            switch (m.Success ? m.Groups[1].Value.ToLower() : "") {
               case "": sources.Add(a); break;
               case "o": output = m.Groups[2].Value; break;
               case "e": errorFile = m.Groups[2].Value; break;
               case "r": references.Add(m.Groups[2].Value); break;
               case "res": resource = m.Groups[2].Value; break;
               case "runtime": runtime = true; break;
            }
         }
         Interpreter apl = new Interpreter();
         apl.Start();
         Compiler c = new Compiler();
         foreach (string s in sources)
            c.Read(s);
         if (c.errors.Count == 0)
            c.Build(apl, output, sources[0], resource, references, runtime ? 0 : 1);
         File.WriteAllLines(errorFile, c.errors);
         return c.errors.Count == 0 ? 0 : 1;
      }

      /// <summary>
      /// Puts this program on the PATH under the name that the generator's CompilerName gives: a
      /// copy beside it (and the assemblies it uses), whose folder goes first on the PATH.
      /// </summary>
      public static void OnPath(object generator) {
         string self = typeof(Compiler).Assembly.Location, dir = Path.GetDirectoryName(self);
         string name = Path.Combine(dir, (string)generator.GetType().GetProperty("CompilerName", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(generator));
         File.Copy(self, name, true);
         Process.Start("chmod", "+x \"" + name + "\"").WaitForExit();
         Environment.SetEnvironmentVariable("PATH", dir + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
      }

      void Error(string file, int line, int column, int number, string text) {
         errors.Add(file + "(" + line + "," + column + ") : error " + number + ": " + text);
      }

      /// <summary>
      /// Reads a source file's classes. The character that opens a function (and closes it) is the
      /// interpreter's, through the table it gave the bridge.
      /// </summary>
      void Read(string file) {
         char lamp = AV.U(AV.I.Lamp);
         string[] lines = File.ReadAllLines(file);
         Stack<string> blocks = new Stack<string>(), namespaces = new Stack<string>();
         Class cls = null;
         List<string> fn = null;
         for (int i = 0; i < lines.Length; i++) {
            string t = lines[i].TrimStart(' ', '\t');
            int column = lines[i].Length - t.Length + 1;
            if (t.Length > 0 && t[0] == lamp) {
               if (fn == null)
                  fn = new List<string> { t };
               else {
                  fn.Add(t);
                  cls?.Functions.Add(fn.ToArray());
                  fn = null;
               }
               continue;
            }
            fn?.Add(t);
            if (t.Length == 0 || t[0] != ':')
               continue;
            string word = Regex.Match(t, @"^:(\w*)").Groups[1].Value, rest = t.Substring(word.Length + 1).Trim();
            if (Array.IndexOf(Statements, word) < 0) {
               Error(file, i + 1, column, SyntaxError, "unknown statement :" + word);
               continue;
            }
            if (word.StartsWith("End")) {
               if (blocks.Count == 0 || blocks.Peek() != word.Substring(3)) {
                  Error(file, i + 1, column, SyntaxError, ":" + word + " with no :" + word.Substring(3));
                  continue;
               }
               blocks.Pop();
               if (word == "EndClass")
                  cls = cls.Parent;
               else if (word == "EndNamespace")
                  namespaces.Pop();
            }
            else if (Array.IndexOf(Statements, "End" + word) >= 0)
               blocks.Push(word);
            if (word == "Namespace")
               namespaces.Push(namespaces.Count == 0 ? rest : namespaces.Peek() + "." + rest);
            else if (word == "Class") {
               string[] parts = rest.Split(new[] { ':' }, 2);
               string[] bases = parts.Length > 1 ? parts[1].Split(',') : new string[0];
               string name = parts[0].Trim();
               cls = new Class {
                  Parent = cls, File = file, Line = i + 1,
                  Name = cls == null && namespaces.Count > 0 ? namespaces.Peek() + "." + name : name,
                  Base = bases.Length > 0 ? bases[0].Trim() : "",
                  Interfaces = bases.Length > 1 ? string.Join(",", bases, 1, bases.Length - 1).Replace(" ", "") : ""
               };
               classes.Add(cls);
            }
            else if (word == "Field")
               cls?.Fields.Add(t);
         }
      }

      /// <summary>
      /// Builds the assembly through the bridge's emit entries: a workspace, the assembly list
      /// (mscorlib and the references), a namespace for each class (inside its outer class's), its
      /// fields and functions, then the classes' types and the assembly file. A failure is an error
      /// at the class being built.
      /// </summary>
      void Build(Interpreter apl, string output, string wsid, string resource, List<string> references, int debug) {
         Class at = null;
         try {
            void* ws = apl.Entry<del_NewWorkspace>("NewWorkspace")(ref *apl.Block, Interpreter.Str(Path.GetFileNameWithoutExtension(output)),
               Interpreter.Str(wsid), Interpreter.Str(output), debug, 0, 0);
            references.Insert(0, "mscorlib.dll");
            void* asms = apl.Entry<del_LoadAssemblies>("LoadAssemblies")(ref *apl.Block, null, null, Interpreter.Str(string.Join(";", references)));
            Dictionary<Class, IntPtr> made = new Dictionary<Class, IntPtr>();
            foreach (Class c in classes) {
               at = c;
               void* ns = apl.Entry<del_NewNamespace>("NewNamespace")(ref *apl.Block, ws, c.Parent == null ? null : (void*)made[c.Parent],
                  Interpreter.Local(Interpreter.Items(null, 0)), classes.IndexOf(c) + 1, Interpreter.Str(c.Name), Interpreter.Str(c.Base),
                  Interpreter.Str(c.Interfaces), Interpreter.Str(c.File), asms, debug);
               made[c] = (IntPtr)ns;
               foreach (string f in c.Fields) {
                  string[] parts = f.Substring(6).Split(AV.U(AV.I.LeftArrow)), words = parts[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                  apl.Entry<del_EmitField>("EmitField")(ref *apl.Block, ws, ns, Interpreter.Local(Interpreter.Items(null, words[words.Length - 1],
                     words[words.Length - 2], parts.Length < 2 ? null : (object)(IntPtr)Value(parts[1].Trim()))), Flags(parts[0]));
               }
               foreach (string[] f in c.Functions)
                  apl.Entry<del_EmitFunction>("EmitFunction")(ref *apl.Block, ws, ns, Interpreter.Local(Function(f)));
            }
            foreach (Class c in classes) {
               at = c;
               apl.Entry<del_FinalizeNamespace>("FinalizeNamespace")(ref *apl.Block, (void*)made[c]);
            }
            at = null;
            apl.Entry<del_FinalizeWorkspace>("FinalizeWorkspace")(ref *apl.Block, ws, Interpreter.Str(Path.GetFileNameWithoutExtension(output)),
               resource == null ? null : Interpreter.Str(resource), Interpreter.Str(wsid));
         }
         catch (Exception e) {
            Error(at == null ? wsid : at.File, at == null ? 1 : at.Line, 1, Interpreter.DomainError, e.Message);
         }
      }

      /// <summary>
      /// The flags (those of Telsalin/src/Emit.cs) of the words of an :Access or :Field statement.
      /// </summary>
      static uint Flags(string words) {
         uint f = 0;
         foreach (string w in words.ToLower().Split(' '))
            f |= w == "private" ? TelsalinNamespace.PRIVATE : w == "protected" ? TelsalinNamespace.FAMILY : w == "shared" ? TelsalinNamespace.SHARED
               : w == "virtual" || w == "override" ? TelsalinNamespace.VIRTUAL : 0;
         return f;
      }

      /// <summary>
      /// A field's initial value: the stand-in reads numbers only (others throw).
      /// </summary>
      static Pocket* Value(string v) {
         return int.TryParse(v, out int n) ? Interpreter.Make(n) : Interpreter.Make(double.Parse(v, CultureInfo.InvariantCulture));
      }

      /// <summary>
      /// A function's pocket: the name in its header line, the flags of its :Access and :Implements
      /// statements (a property's accessor takes the property's name) and a signature for each
      /// :Signature statement ([result type←]name [type name{,type name}]).
      /// </summary>
      static Pocket* Function(string[] lines) {
         char arrow = AV.U(AV.I.LeftArrow);
         string h = lines[0].Split(';')[0];
         string name = h.Substring(h.LastIndexOf(arrow) + 1).Trim(lines[0][0], ' ').Split(' ')[0];
         uint flags = 0;
         List<object> sigs = new List<object>();
         foreach (string l in lines) {
            Match m = Regex.Match(l, @"^:(\w+)\s*(.*)$");
            string word = m.Groups[1].Value, rest = m.Groups[2].Value.Trim();
            string[] w = rest.Split(' ');
            if (word == "Access")
               flags |= Flags(rest);
            else if (word == "Implements") {
               flags |= w[0] == "Constructor" ? TelsalinNamespace.CTOR : w[0] == "PropertyGet" ? TelsalinNamespace.PROPGET
                  : w[0] == "PropertySet" ? TelsalinNamespace.PROPSET : 0;
               name = w[0].StartsWith("Property") ? w[1] : name;
            }
            else if (word == "Signature") {
               string[] parts = rest.Split(arrow), call = parts[parts.Length - 1].Split(new[] { ' ' }, 2);
               List<string> sig = new List<string> { parts.Length > 1 ? parts[0] : "" };
               if (call.Length > 1)
                  foreach (string a in call[1].Split(','))
                     sig.AddRange(a.Trim().Split(' '));
               sigs.Add((IntPtr)Interpreter.Items(sig.ToArray()));
            }
         }
         return Interpreter.Items(null, name, (int)flags, (IntPtr)Interpreter.Items(sigs.ToArray()));
      }
   }
}
