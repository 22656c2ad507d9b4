/*
 * Drives the bridge's entry table the way the interpreter calls it. Objects travel as handles from
 * Module1.SaveObject, arguments travel as pockets wrapped in LOCALPs, and each entry is fetched by
 * name and called with the shared interpreter's block. Member turns a name into a member handle
 * through IsMember, and Call hands that handle to CallMethod, then reads the result pocket or, on
 * a nonzero return, the saved exception. The request tests instead fill a tagNET_FROM_APL block by
 * hand and call its Find entry before its Invoke step, since the Invoke step reads what Find
 * wrote.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Stubs;
using Xunit;

/// <summary>
/// The protected constructor can only be reached through CallBaseConstructor;
/// MakesAndManagesObjects expects that entry to run it on a Callee and set V.
/// </summary>
public class CallBase {
   public int V;
   public CallBase() { }
   protected CallBase(int v) { V = v; }
}

/// <summary>
/// Twice is static and Plus is an instance method, so CallMethod's handling of a missing or
/// unneeded instance can be checked; F is the field for SetField and GetField.
/// </summary>
public class Callee : CallBase {
   public int F;
   public static int Twice(int x) { return 2 * x; }
   public int Plus(int x) { return F + x; }
}

// Objects made and their members called, through the entry table.
public unsafe class CallTests {
   /// <summary>
   /// Static and started once in the static constructor, so every test in the class shares one
   /// interpreter and its block.
   /// </summary>
   static readonly Interpreter apl = new Interpreter();

   static CallTests() {
      apl.Start();
   }

   static T E<T>(string name) where T : class { return apl.Entry<T>(name); }
   static void* Save(object o) { return Module1.SaveObject(o); }
   static object Saved(int h) { return Module1.GetSavedObject((void*)h); }
   /// <summary>
   /// A null value gives a local with no pocket, which serves as an empty slot for entries that
   /// write a result into it.
   /// </summary>
   static LOCALP* L(object v) { return Interpreter.Local(v == null ? null : Interpreter.Make(v)); }
   /// <summary>
   /// The type is passed as a saved handle with no assembly or name, and args become the
   /// constructor's arguments, e.g. "ab" for a StringBuilder.
   /// </summary>
   static void* New(Type t, object args) { return E<del_Load>("Load")(ref *apl.Block, null, null, Save(t), L(args)); }
   /// <summary>
   /// With t null, the member is looked up on the object behind h; the entry writes the member
   /// handle into l, and s is written but not checked.
   /// </summary>
   static void* Member(void* h, Type t, string name) {
      int s;
      void* l = null;
      E<del_IsMember>("IsMember")(ref *apl.Block, h, t == null ? null : Save(t), Interpreter.Str(name), &s, &l, 0);
      return l;
   }
   // The method's result, or the exception that the call gave the interpreter.
   static object Call(void* h, Type t, string name, object args) {
      LOCALP* lp = L(args);
      // The same local carries the arguments in and the result out.
      int rc = E<del_CallMethod>("CallMethod")(ref *apl.Block, h, Member(h, t, name), lp, 0);
      return rc != 0 ? Saved(rc) : Interpreter.Read(lp->lp);
   }

   [Fact]
   public void MakesAndManagesObjects() {
      // The assembly array and the type's name are passed here instead of a Type handle.
      void* sb = E<del_Load>("Load")(ref *apl.Block, Save(new[] { typeof(StringBuilder).Assembly }), Interpreter.Str("System.Text.StringBuilder"), null, L("ab"));
      LOCALP* lp = L(null);
      Assert.Equal(0, E<del__ToString>("_ToString")(ref *apl.Block, sb, null, lp));
      Assert.Equal("ab", Interpreter.Read(lp->lp));
      int flags;
      object cs = Module1.GetSavedObject(E<del_GetConstructors>("GetConstructors")(ref *apl.Block, Save(typeof(StringBuilder)), &flags));
      Assert.Equal(typeof(StringBuilder).GetConstructors(), cs);
      Assert.Equal(7, flags);
      void* d = New(typeof(Callee), null);
      // Runs the protected base constructor with 9 on the already made object, so its V becomes 9.
      Assert.Equal(0, E<del_CallBaseConstructor>("CallBaseConstructor")(ref *apl.Block, d, null, &L(9)->lp));
      Assert.Equal(9, ((Callee)Module1.GetSavedObject(d)).V);
      Assert.Equal((short)3, Module1.GetSavedObject(E<del_Cast>("Cast")(ref *apl.Block, (int)TypeCode.Int16, null, null, L(3))));
      Assert.Equal(1, E<del_Compact>("Compact")(ref *apl.Block));
      // A delegate type is made from the interpreter function named.
      int ran = 0;
      // The third item of the constructor arguments names this function; invoking the made
      // delegate must run it exactly once.
      apl.Define("Go", (l, r) => { ran++; return null; });
      ((Action)Module1.GetSavedObject(New(typeof(Action), new object[] { 0, 0, "Go" })))();
      Assert.Equal(1, ran);
   }

   [Fact]
   public void CallsMethodsByTheirBestOverload() {
      void* sb = New(typeof(StringBuilder), "ab");
      // Append returns the builder itself, so the result comes back as a Ref and not as data; the
      // three arguments pick the string, int and double overloads.
      foreach (object a in new object[] { "cd", 3, 2.5 })
         Assert.IsType<Ref>(Call(sb, null, "Append", a));
      Assert.Equal("abcd32.5", Call(sb, null, "ToString", null));
      // [1, 2] picks ToString(start, length): 2 characters from index 1 of "abcd32.5" are "bc".
      Assert.Equal("bc", Call(sb, null, "ToString", new[] { 1, 2 }));
      Assert.Equal(2.5, Call(null, typeof(Math), "Max", new[] { 2.5, 1 }));
      // Two integers pick the int overload of Max, so the result is the int 7 and not a double.
      Assert.Equal(7, Call(null, typeof(Math), "Max", new[] { 3, 7 }));
   }

   [Fact]
   public void ReadsAndSetsPropertiesAndFields() {
      void* d = New(typeof(Dictionary<string, int>), null);
      void* item = Member(d, null, "Item");
      // The right argument holds the key then the value: Item["k"] = 5.
      Assert.Equal(0, E<del_SetProperty>("SetProperty")(ref *apl.Block, d, item, L(new object[] { "k", 5 }), 1));
      LOCALP* lp = L("k");
      Assert.Equal(0, E<del_GetProperty>("GetProperty")(ref *apl.Block, d, item, lp));
      Assert.Equal(5, Interpreter.Read(lp->lp));
      uint syn;
      void* dp = E<del_FindNetDefaultProp>("FindNetDefaultProp")(ref *apl.Block, d, null, &syn);
      Assert.Equal(new[] { typeof(Dictionary<string, int>).GetProperty("Item") }, Module1.GetSavedObject(dp));
      Assert.Equal(6u, syn);
      void* sb = New(typeof(StringBuilder), "abc");
      // Setting Length to 2 cuts "abc" to "ab".
      Assert.Equal(0, E<del_SetProperty>("SetProperty")(ref *apl.Block, sb, Member(sb, null, "Length"), L(2), 0));
      Assert.Equal("ab", Module1.GetSavedObject(sb).ToString());
      void* o = New(typeof(Callee), null);
      void* f = Member(o, null, "F");
      E<del_SetField>("SetField")(ref *apl.Block, o, f, L(4));
      lp = L(null);
      Assert.Equal(0, E<del_GetField>("GetField")(ref *apl.Block, o, f, lp));
      Assert.Equal(4, Interpreter.Read(lp->lp));
   }

   [Fact]
   public void WritesByRefsBackAndGivesErrors() {
      void* r = New(typeof(Telsalin.ByRef), 0);
      // The ByRef object sits in the out parameter as a Ref, and the parsed 12 is written back
      // into its Value.
      Assert.Equal(true, Call(null, typeof(int), "TryParse", new object[] { "12", new Ref((int)r) }));
      Assert.Equal(12, ((Telsalin.ByRef)Module1.GetSavedObject(r)).Value);
      // A plain 0 in the out position still lets the call run.
      Assert.Equal(true, Call(null, typeof(int), "TryParse", new object[] { "13", 0 }));
      // No Max overload takes a string, so the error arrives as a saved MissingMethodException; an
      // exception thrown by the method itself (Parse) arrives the same way.
      Assert.IsType<MissingMethodException>(Call(null, typeof(Math), "Max", new object[] { "ab", 1 }));
      Assert.IsType<FormatException>(Call(null, typeof(int), "Parse", "xy"));
   }

   [Fact]
   public void RequestsChooseTheOverloadByScore() {
      void* sb = New(typeof(StringBuilder), null);
      foreach (var c in new (object arg, Type param)[] { ("cd", typeof(string)), ('e', typeof(char)), (3, typeof(int)), (2.5, typeof(double)), (true, typeof(bool)) }) {
         // A fresh block for each argument; the tagNET_FROM_APL2 view of the same memory is read
         // for the chosen index into the saved MethodBase array in class_id.
         tagNET_FROM_APL1* b = (tagNET_FROM_APL1*)Interpreter.Alloc(sizeof(tagNET_FROM_APL1));
         b->members = (int)Member(sb, null, "Append");
         b->args = (int)Interpreter.Make(c.arg);
         b->instance = (int)sb;
         E<del_FindMethodMatch>("FindMethodMatch")(ref *apl.Block, (tagNET_FROM_APL*)b);
         Assert.Equal(c.param, ((MethodBase[])Saved(b->class_id))[((tagNET_FROM_APL2*)b)->index].GetParameters()[0].ParameterType);
         Module1._InvokeMethodMatch(apl.Block, (tagNET_FROM_APL*)b);
         // object_id holds the result, which is the builder because Append returns it; the builder
         // then reads "" + "cd" + 'e' + "3" + "2.5" + "True".
         Assert.Same(Module1.GetSavedObject(sb), Saved(b->object_id));
      }
      Assert.Equal("cde32.5True", Module1.GetSavedObject(sb).ToString());
   }

   [Fact]
   public void PropertyRequestsTakeGetOrSetAccessors() {
      void* l = New(typeof(List<int>), null);
      ((List<int>)Module1.GetSavedObject(l)).Add(1);
      tagNET_FROM_APL1* b = (tagNET_FROM_APL1*)Interpreter.Alloc(sizeof(tagNET_FROM_APL1));
      // The first pass sets Item[0] = 8 (set is 1); the second, with 0 and set 0, reads Item[0]
      // back, so object_id ends holding 8.
      foreach (object args in new object[] { new[] { 0, 8 }, 0 }) {
         b->members = (int)Member(l, null, "Item");
         b->args = (int)Interpreter.Make(args);
         b->instance = (int)l;
         b->set = args is int[] ? 1 : 0;
         E<del_FindPropMatch>("FindPropMatch")(ref *apl.Block, (tagNET_FROM_APL*)b);
         Module1._InvokePropMatch(apl.Block, (tagNET_FROM_APL*)b);
      }
      Assert.Equal(8, Saved(b->object_id));
   }

   [Fact]
   public void StaticAndInstanceMembersAndArrayParameters() {
      void* o = New(typeof(Callee), null);
      // The static Twice is still found and run when an instance is given.
      Assert.Equal(8, Call(o, null, "Twice", 4));
      // Plus needs an instance, so a null one gives a TargetException.
      Assert.IsType<TargetException>(Saved(E<del_CallMethod>("CallMethod")(ref *apl.Block, null, Member(o, null, "Plus"), L(1), 0)));
      // The string array goes whole to Join's array parameter.
      Assert.Equal("ab, cd", Call(null, typeof(string), "Join", new object[] { ", ", new[] { "ab", "cd" } }));
      // Three items match no two-parameter Max, and two items match no one-parameter Abs.
      Assert.IsType<MissingMethodException>(Call(null, typeof(Math), "Max", new[] { 1, 2, 3 }));
      Assert.IsType<MissingMethodException>(Call(null, typeof(Math), "Abs", new[] { -1, 2 }));
   }
}
