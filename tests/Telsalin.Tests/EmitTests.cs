/*
 * Builds classes in a fresh workspace through the interpreter's named entries, finalizes them into
 * a .dll in a temporary folder for each test, then loads that assembly and checks its types by
 * reflection. NewWorkspace has to run first: it starts the interpreter and sets ws and name, which
 * Class, Emit, Field and Save all read. Fn and Att build the linked pockets that describe a
 * function and its attributes. Save finalizes each class before the workspace, so the written
 * assembly holds them all. The tests cover member shapes, running an instance, signatures and
 * access, overrides and interfaces, initial field values and unknown type names.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Stubs;
using Xunit;

/// <summary>
/// Interface named by the text ICalc when classes are declared; it lives in this test assembly, one
/// of the two in asms.
/// </summary>
public interface ICalc { int Add(int a, int b); }
/// <summary>
/// Base with Int32 and Int64 overloads of Twice, so an emitted Twice with Int32, Double and Int64
/// signatures matches two base methods.
/// </summary>
public class EmitBase { public virtual int Twice(int x) { return 2 * x; } public virtual long Twice(long x) { return 2 * x; } }
/// <summary>
/// Marker attribute that an Att pocket puts on one parameter, to check that it lands there and
/// nowhere else.
/// </summary>
public class TagAttribute : Attribute { }

/// <summary>
/// Interpreter classes emitted through the entries into an assembly file.
/// </summary>
public unsafe class EmitTests {
   /// <summary>
   /// xUnit makes a new EmitTests for each test, so each test gets its own interpreter, folder and
   /// workspace.
   /// </summary>
   readonly Interpreter apl = new Interpreter();
   /// <summary>
   /// Folder unique to this instance; the emitted .dll and src.dws are written here.
   /// </summary>
   readonly string dir = Path.Combine(Path.GetTempPath(), "emit" + Guid.NewGuid().ToString("N"));
   /// <summary>
   /// Saved handle to the core library and this test assembly, passed to NewNamespace and
   /// FindOverrideTargets; the type names used here, such as System.Object, ICalc and EmitBase,
   /// come from these two.
   /// </summary>
   readonly void* asms = Module1.SaveObject(new[] { typeof(object).Assembly, typeof(EmitTests).Assembly });
   /// <summary>
   /// Workspace handle set by NewWorkspace and read by every later entry call.
   /// </summary>
   void* ws;
   /// <summary>
   /// Assembly name, the prefix plus a GUID, so tests in one process don't share a name.
   /// </summary>
   string name;

   /// <summary>
   /// Opens a workspace whose output is dir/name.dll, with src.dws as its source file. The trailing
   /// 1 and 2 come back as the debug and isolation attribute values, as the first test checks. With
   /// session set, apl.Thunks is passed, and the session test then finds the saved assembly among
   /// those already loaded.
   /// </summary>
   void* NewWorkspace(string n, bool session = false) {
      apl.Start();
      Directory.CreateDirectory(dir);
      name = n + Guid.NewGuid().ToString("N");
      return ws = apl.Entry<del_NewWorkspace>("NewWorkspace")(ref *apl.Block, Interpreter.Str(name), Interpreter.Str("src.dws"),
         Interpreter.Str(Path.Combine(dir, name + ".dll")), 1, session ? apl.Thunks : 0, 2);
   }

   /// <summary>
   /// Declares a class with an optional base and interface list, tagged with calc.apl as its source
   /// file. flags goes into the first pocket; IShape shows that 1 makes an interface. A base name
   /// that won't resolve throws TypeLoadException.
   /// </summary>
   void* Class(string n, string bas, string ints, int flags = 0) {
      return apl.Entry<del_NewNamespace>("NewNamespace")(ref *apl.Block, ws, null, Interpreter.Local(Interpreter.Items(null, flags)), 3,
         Interpreter.Str(n), bas == null ? null : Interpreter.Str(bas), ints == null ? null : Interpreter.Str(ints), Interpreter.Str("calc.apl"), asms, 0);
   }

   /// <summary>
   /// Pockets nest inside other pockets as IntPtr items, so pointers are cast before they go to
   /// Interpreter.Items.
   /// </summary>
   static IntPtr P(Pocket* p) { return (IntPtr)p; }

   /// <summary>A function pocket; each signature: result type, then type and name per argument.</summary>
   static Pocket* Fn(Pocket* atts, string n, uint flags, params string[][] sigs) {
      // Links atts, the name, the flags and a list of signature pockets. For I2 the result is
      // Int32, then Int32 a and Int32 b, giving Add(Int32 a, Int32 b). An empty result string
      // gives void, as Hidden shows.
      return Interpreter.Items(P(atts), n, (int)flags, P(Interpreter.Items(sigs.Select(s => (object)P(Interpreter.Items(s))).ToArray())));
   }

   /// <summary>
   /// Puts an attribute entry in front of next. A parameter name puts the attribute on that
   /// parameter, and null puts it on the function, as Scale shows.
   /// </summary>
   static Pocket* Att(Pocket* next, string param, string type) {
      return Interpreter.Items(P(next), param, type, null);
   }

   /// <summary>
   /// Emits one function with all its signatures; anything other than 1 from the entry fails the
   /// test.
   /// </summary>
   void Emit(void* ns, Pocket* fn) {
      Assert.Equal(1, apl.Entry<del_EmitFunction>("EmitFunction")(ref *apl.Block, ws, ns, Interpreter.Local(fn)));
   }

   /// <summary>
   /// Declares a field with an optional initial value pocket; flags sets access, and SHARED makes
   /// it static. The entry's result is not checked.
   /// </summary>
   void Field(void* ns, string n, string type, Pocket* value, uint flags) {
      apl.Entry<del_EmitField>("EmitField")(ref *apl.Block, ws, ns, Interpreter.Local(Interpreter.Items(null, n, type, P(value))), flags);
   }

   Assembly Save(params IntPtr[] classes) {
      // Every class is finalized before the workspace, so each appears in the saved assembly.
      foreach (IntPtr c in classes)
         Assert.Equal(1, apl.Entry<del_FinalizeNamespace>("FinalizeNamespace")(ref *apl.Block, (void*)c));
      // The workspace file has to exist before FinalizeWorkspace, which embeds its bytes; the
      // first test reads 1, 2, 3, 250 back from BinaryAttribute.
      File.WriteAllBytes(Path.Combine(dir, "src.dws"), new byte[] { 1, 2, 3, 250 });
      void* a = apl.Entry<del_FinalizeWorkspace>("FinalizeWorkspace")(ref *apl.Block, ws, Interpreter.Str(name), null, Interpreter.Str(Path.Combine(dir, "src.dws")));
      // FinalizeWorkspace gives back a saved handle to an Assembly object.
      Assert.IsAssignableFrom<Assembly>(Module1.GetSavedObject(a));
      // Loads the file at the path given to NewWorkspace, so reflection sees the finished types.
      return Assembly.LoadFile(Path.Combine(dir, name + ".dll"));
   }

   /// <summary>
   /// Signature of int Add(int a, int b): the result type first, then a type and name for each
   /// argument.
   /// </summary>
   static readonly string[] I2 = { "System.Int32", "System.Int32", "a", "System.Int32", "b" };

   [Fact]
   public void ExportsCalcAsAnAssemblyWithTheWorkspaceInside() {
      NewWorkspace("CalcWs");
      void* calc = Class("Calc", "System.Object", "ICalc");
      // Both signatures go in one function pocket and come out as two Add overloads.
      Emit(calc, Fn(null, "Add", TelsalinNamespace.VIRTUAL, I2, new[] { "System.Double", "System.Double", "a", "System.Double", "b" }));
      Field(calc, "Start", "System.Int32", Interpreter.Make(42), 0);
      // PROPGET with only a result type makes a get_Total accessor and a Total property.
      Emit(calc, Fn(null, "Total", TelsalinNamespace.PROPGET, new[] { "System.Int32" }));
      apl.Entry<del_EmitEvent>("EmitEvent")(ref *apl.Block, ws, calc, Interpreter.Local(Interpreter.Items(null, "Changed", "System.EventHandler")));
      // GetTypeBuilder still gives the type named Calc before the workspace is saved.
      void* tb = apl.Entry<del_GetTypeBuilder>("GetTypeBuilder")(ref *apl.Block, calc);
      Assert.Equal("Calc", ((Type)Module1.GetSavedObject(tb)).Name);
      Type t = Save((IntPtr)calc).GetType("Calc");
      // EmitDestroy runs after Save, and t stays usable afterwards.
      apl.Entry<del_EmitDestroy>("EmitDestroy")(ref *apl.Block, calc);

      // The list leaves out any static constructor and is sorted ordinally, so the expected text
      // doesn't depend on reflection order.
      string members = string.Join("; ", t.GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly)
         .Where(m => m.Name != ".cctor").Select(m => m.MemberType + " " + m).OrderBy(s => s, StringComparer.Ordinal));
      Assert.Equal("Constructor Void .ctor(); Event System.EventHandler Changed; Field System.Int32 Start; Method Double Add(Double, Double); "
         + "Method Int32 Add(Int32, Int32); Method Int32 get_Total(); Method Void add_Changed(System.EventHandler); "
         + "Method Void remove_Changed(System.EventHandler); Property Int32 Total", members);
      Assert.Equal(typeof(object), t.BaseType);
      Assert.Equal(new[] { typeof(ICalc) }, t.GetInterfaces());
      Assert.Equal(new[] { "a", "b" }, t.GetMethod("Add", new[] { typeof(int), typeof(int) }).GetParameters().Select(p => p.Name));
      Assembly a = t.Assembly;
      // Workspace settings become assembly attributes, and the class carries the calc.apl file
      // given to Class.
      Assert.Equal(new byte[] { 1, 2, 3, 250 }, a.GetCustomAttribute<BinaryAttribute>()._ws);
      Assert.Equal("src.dws", a.GetCustomAttribute<TelsalinSourceFileAttribute>().file);
      Assert.Equal(1, a.GetCustomAttribute<TelsalinDebugAttribute>().debug);
      Assert.Equal(2, a.GetCustomAttribute<TelsalinIsolationAttribute>().isolation);
      Assert.Equal("calc.apl", t.GetCustomAttribute<TelsalinSourceFileAttribute>().file);
   }

   [Fact]
   public void AnInstanceMadeInSessionRunsAddThroughTheInterpreter() {
      NewWorkspace("RunWs", true);
      void* calc = Class("Calc", "System.Object", null);
      Emit(calc, Fn(null, "Add", 0, I2));
      Field(calc, "Start", "System.Int32", Interpreter.Make(42), 0);
      Field(calc, "Step", "System.Double", Interpreter.Make(2.5), TelsalinNamespace.SHARED);
      // The emitted class runs these interpreter functions. Add reads its right argument as an
      // array of the two ints.
      apl.Define("Calc", (l, r) => Interpreter.Make(7));
      apl.Define("Add", (l, r) => { object[] a = (object[])Interpreter.Read(r); return Interpreter.Make((int)a[0] + (int)a[1]); });
      Save((IntPtr)calc);
      // The session workspace's assembly is already loaded, so it is found by its unique name and
      // not loaded from the file.
      Type t = ((AppDomain.CurrentDomain.GetAssemblies().First(x => x.GetName().Name == name))).GetType("Calc");
      object o = Activator.CreateInstance(t);
      // 2 and 3 reach the interpreter's Add, which gives 5.
      Assert.Equal(5, t.GetMethod("Add").Invoke(o, new object[] { 2, 3 }));
      // Start gets 42 from its value pocket when the object is made; Step, being SHARED, is static
      // and read with a null target.
      Assert.Equal(42, t.GetField("Start").GetValue(o));
      Assert.Equal(2.5, t.GetField("Step").GetValue(null));
   }

   [Fact]
   public void SignaturesAccessAndAttributesFollowTheFunctionPocket() {
      NewWorkspace("SigWs");
      void* c = Class("Sig", null, null);
      // The outer entry, ObsoleteAttribute with no parameter name, is on the function; its next
      // entry puts TagAttribute on parameter factor.
      Pocket* atts = Att(Att(null, "factor", "TagAttribute"), null, "System.ObsoleteAttribute");
      Emit(c, Fn(atts, "Scale", TelsalinNamespace.SHARED, new[] { "System.Double", "System.Double", "factor", "System.Int32", "n" }));
      // An empty result type makes Hidden return void.
      Emit(c, Fn(null, "Hidden", TelsalinNamespace.PRIVATE, new[] { "" }));
      Emit(c, Fn(null, "Guarded", TelsalinNamespace.FAMILY, new[] { "System.String" }));
      // A PROPGET and a PROPSET with one name make a single indexed property Level. The setter
      // takes index i, then value, and returns void.
      Emit(c, Fn(null, "Level", TelsalinNamespace.PROPGET, new[] { "System.Int32", "System.Int32", "i" }));
      Emit(c, Fn(null, "Level", TelsalinNamespace.PROPSET, new[] { "", "System.Int32", "i", "System.Int32", "value" }));
      Type t = Save((IntPtr)c).GetType("Sig");
      MethodInfo scale = t.GetMethod("Scale");
      Assert.True(scale.IsStatic && scale.ReturnType == typeof(double));
      Assert.NotNull(scale.GetCustomAttribute<ObsoleteAttribute>());
      ParameterInfo[] ps = scale.GetParameters();
      Assert.Equal(new[] { typeof(double), typeof(int) }, ps.Select(p => p.ParameterType));
      Assert.NotNull(ps[0].GetCustomAttribute<TagAttribute>());
      Assert.Null(ps[1].GetCustomAttribute<TagAttribute>());
      MethodInfo hidden = t.GetMethod("Hidden", BindingFlags.NonPublic | BindingFlags.Instance);
      Assert.True(hidden.IsPrivate && hidden.ReturnType == typeof(void));
      Assert.True(t.GetMethod("Guarded", BindingFlags.NonPublic | BindingFlags.Instance).IsFamily);
      PropertyInfo level = t.GetProperty("Level");
      Assert.Equal(new[] { typeof(int) }, level.GetIndexParameters().Select(p => p.ParameterType));
      Assert.Equal("get_Level", level.GetGetMethod().Name);
      Assert.Equal("set_Level", level.GetSetMethod().Name);
   }

   [Fact]
   public void OverridesAndInterfacesAreBound() {
      NewWorkspace("OvrWs");
      // Of the three signatures, only Int32 and Int64 have a Twice in EmitBase, so
      // FindOverrideTargets reports 2.
      Pocket* twice = Fn(null, "Twice", TelsalinNamespace.VIRTUAL, new[] { "System.Int32", "System.Int32", "x" }, new[] { "System.Double", "System.Double", "x" }, new[] { "System.Int64", "System.Int64", "x" });
      Assert.Equal(2u, apl.Entry<del_FindOverrideTargets>("FindOverrideTargets")(ref *apl.Block, Module1.SaveObject(typeof(EmitBase)), asms, Interpreter.Local(twice)));
      void* d = Class("Derived", "EmitBase", "ICalc");
      Emit(d, twice);
      // A name qualified by the interface gives an explicit implementation, which is private, as
      // checked below.
      Emit(d, Fn(null, "ICalc.Add", 0, I2));
      // Flags 1 makes IShape an interface.
      void* i = Class("IShape", null, null, 1);
      Emit(i, Fn(null, "Area", 0, new[] { "System.Double" }));
      Assembly a = Save((IntPtr)d, (IntPtr)i);
      Type t = a.GetType("Derived");
      MethodInfo m = t.GetMethod("Twice", new[] { typeof(int) });
      Assert.Equal(typeof(EmitBase), m.GetBaseDefinition().DeclaringType);
      // $BASETwice is emitted only for signatures that override, so there is an Int32 one and no
      // Double one.
      Assert.NotNull(t.GetMethod("$BASETwice", new[] { typeof(int) }));
      Assert.Null(t.GetMethod("$BASETwice", new[] { typeof(double) }));
      // A base call runs the base's overload of the same parameter types.
      tagNET_FROM_APL1* b = (tagNET_FROM_APL1*)Interpreter.Alloc(sizeof(tagNET_FROM_APL1));
      // class_id holds the method, instance a Derived made without running its constructor, and
      // object_id the argument array; is_base asks for the base overload.
      b->class_id = (int)Module1.SaveObject(new[] { m });
      b->instance = (int)Module1.SaveObject(FormatterServices.GetUninitializedObject(t));
      b->object_id = (int)Module1.SaveObject(new object[] { 4 });
      b->is_base = 1;
      Module1._InvokeMethodMatch(apl.Block, (tagNET_FROM_APL*)b);
      // The result replaces object_id: the base Twice(4) gives 8.
      Assert.Equal(8, Module1.GetSavedObject((void*)b->object_id));
      LOCALP* lp = Interpreter.Local(Interpreter.Make(5));
      // CallMethod on the same instance with 5 returns 0 and leaves 10 in the local.
      Assert.Equal(0, apl.Entry<del_CallMethod>("CallMethod")(ref *apl.Block, (void*)b->instance, Module1.SaveObject(new[] { m }), lp, 1));
      Assert.Equal(10, Interpreter.Read(lp->lp));
      MethodInfo target = t.GetInterfaceMap(typeof(ICalc)).TargetMethods[0];
      Assert.True(target.Name == "ICalc.Add" && target.IsPrivate);
      Type shape = a.GetType("IShape");
      Assert.True(shape.IsInterface && shape.GetMethod("Area").IsAbstract);
      // The interface has no private static fields.
      Assert.Empty(shape.GetFields(BindingFlags.NonPublic | BindingFlags.Static));
   }

   [Fact]
   public void InitialValuesGoIntoTheAssemblyAsTheirPockets() {
      NewWorkspace("FldWs");
      void* c = Class("Flds", null, null);
      // Pocket holding three ints.
      Pocket* v = Interpreter.Make(new[] { 500000, 6, 7 });
      Field(c, "Start", "System.Int32[]", v, 0);
      Field(c, "Plain", "System.Int32", null, TelsalinNamespace.PRIVATE);
      Type t = Save((IntPtr)c).GetType("Flds");
      byte[] bytes = t.GetField("Start").GetCustomAttribute<InitialFieldValue>()._bytes;
      // The attribute holds the whole pocket: its first word times 4 is the byte length.
      Assert.Equal(v[0].word * 4, bytes.Length);
      // The data starts 16 bytes in and is read as consecutive Int32 values 500000, 6 and 7.
      Assert.Equal(new[] { 500000, 6, 7 }, Enumerable.Range(0, 3).Select(k => BitConverter.ToInt32(bytes, 16 + 4 * k)));
      // A field with a null value pocket gets no InitialFieldValue.
      Assert.Null(t.GetField("Plain", BindingFlags.NonPublic | BindingFlags.Instance).GetCustomAttribute<InitialFieldValue>());
   }

   [Fact]
   public void AnUnknownTypeNameIsRefused() {
      NewWorkspace("BadWs");
      void* c = Class("Bad", null, null);
      // An unresolved parameter type throws from EmitFunction and no F is added; an unresolved
      // base throws from NewNamespace.
      Assert.Throws<TypeLoadException>(() => Emit(c, Fn(null, "F", 0, new[] { "System.Int32", "No.Such", "x" })));
      Assert.Throws<TypeLoadException>(() => Class("Worse", "No.Such", null));
      // Bad still finalizes after its failed emit.
      Type t = Save((IntPtr)c).GetType("Bad");
      Assert.Null(t.GetMethod("F"));
   }
}
