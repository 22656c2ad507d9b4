/*
 * Checks the bridge entries that load assemblies, find types, namespaces and members, and describe
 * them to the interpreter. All calls go through the one started Interpreter held in apl. Shadowed
 * and Shadowing give a small type to look members up in: a hiding method, a field, an indexer, an
 * event, a static method and a private method. Load builds or extends an assembly-list handle.
 * IsType and IsMember turn the returned handles back into objects. Put writes names in the
 * interpreter's byte codes, and Desc returns a description prefixed by the count the entry
 * reports.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Stubs;
using Xunit;

public class Shadowed {
   public void M(int x) { }
}

/// <summary>
/// M hides the base M with new, so member lookup can be checked to return only the most derived
/// one.
/// </summary>
public class Shadowing : Shadowed {
   public new void M(int x) { }
   public int F;
   public int this[int i] { get { return i; } }
   public event EventHandler E { add { } remove { } }
   public static void S() { }
   void Hidden() { }
}

// Types, assemblies and member descriptions, through the entry table.
public unsafe class TypeTests {
   /// <summary>
   /// One interpreter serves every test in the class, started once. Its Types list grows across
   /// tests, so counts are always taken relative to an earlier count.
   /// </summary>
   static readonly Interpreter apl = Started();

   static Interpreter Started() {
      Interpreter i = new Interpreter();
      i.Start();
      return i;
   }

   static T E<T>(string name) where T : class { return apl.Entry<T>(name); }
   static sbyte* S(string s) { return Interpreter.Str(s); }
   static void* Save(object o) { return Module1.SaveObject(o); }
   static object Saved(void* h) { return Module1.GetSavedObject(h); }
   static void* Load(void* domain, void* ass, string names) { return E<del_LoadAssemblies>("LoadAssemblies")(ref *apl.Block, domain, ass, S(names)); }
   static Type IsType(void* ass, string name) {
      void* h = null;
      // Gives null unless the entry returns 1.
      return E<del_IsType>("IsType")(ref *apl.Block, ass, S(name), &h) == 1 ? (Type)Saved(h) : null;
   }
   /// <summary>
   /// The entry's two outputs, an int and a handle, are copied out, and the handle is turned back
   /// into its saved member array; flags is passed through unchanged.
   /// </summary>
   static int IsMember(void* handle, void* type, string name, out int syn, out object list, int flags = 0) {
      int s;
      void* l = null;
      int r = E<del_IsMember>("IsMember")(ref *apl.Block, handle, type, S(name), &s, &l, flags);
      syn = s;
      list = Saved(l);
      return r;
   }
   /// <summary>
   /// Writes each character as the interpreter's byte code for it, followed by a terminating zero.
   /// </summary>
   static void Put(byte* at, string s) {
      for (int i = 0; i < s.Length; i++)
         at[i] = Interpreter.Code(s[i]);
      at[s.Length] = 0;
   }
   /// <summary>
   /// The buffer must hold at least the name and its terminator, because the name goes in as input
   /// and the entry overwrites it with the description. The result is the entry's return value, a
   /// colon, and the buffer text.
   /// </summary>
   static string Desc(void* handle, string name, int len, int full) {
      sbyte* buf = (sbyte*)Interpreter.Alloc(Math.Max(len, name.Length + 1));
      Put((byte*)buf, name);
      int n = E<del_GetDesc>("GetDesc")(ref *apl.Block, handle, null, buf, len, full);
      return n + ":" + new string(buf);
   }

   [Fact]
   public void FindsAssembliesTypesAndNamespaces() {
      // Assembly names are separated by semicolons. A type that none of the listed assemblies
      // defines gives null.
      void* list = Load(null, null, "mscorlib.dll;System.Xml.dll");
      Assert.Equal(typeof(XmlDocument), IsType(list, "System.Xml.XmlDocument"));
      Assert.Null(IsType(list, "System.Xml.NoSuchType"));
      del_IsNamespace ns = E<del_IsNamespace>("IsNamespace");
      Assert.Equal(1, ns(ref *apl.Block, list, S("System.Collections.Generic")));
      // IsNamespace matches whole namespace names, including Microsoft, which has namespaces under
      // it. It does not match a partial name such as System.Collect.
      Assert.Equal(1, ns(ref *apl.Block, list, S("Microsoft")));
      Assert.Equal(0, ns(ref *apl.Block, list, S("System.Collect")));
      del_IsTypeOrNamespace tn = E<del_IsTypeOrNamespace>("IsTypeOrNamespace");
      // Without any assembly list, IsTypeOrNamespace answers 2 for a namespace, 1 for a type and 0
      // for neither.
      Assert.Equal(2, tn(ref *apl.Block, S("System.Collections.Generic")));
      Assert.Equal(1, tn(ref *apl.Block, S("System.Collections.ArrayList")));
      Assert.Equal(0, tn(ref *apl.Block, S("System.Collections.NoSuch")));
   }

   [Fact]
   public void AListExtendsTheOneGivenAndLoadsIntoTheDomainGiven() {
      void* first = Load(null, null, "mscorlib.dll");
      // Passing an existing list returns a new, longer handle, and the first list still lacks
      // System.Xml.
      void* both = Load(null, first, "System.Xml.dll");
      Assert.Equal(new[] { typeof(object).Assembly, typeof(XmlDocument).Assembly }, (Assembly[])Saved(both));
      Assert.Null(IsType(first, "System.Xml.XmlDocument"));
      // Nested types are found by their names with a +.
      Assert.Equal(typeof(Environment.SpecialFolder), IsType(first, "System.Environment+SpecialFolder"));
      AppDomain d = AppDomain.CreateDomain("other");
      try {
         // With a domain handle, the assembly loads into that domain, where it is found by name.
         // The finally block unloads the domain even when the check fails.
         Load(Save(d), null, Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "System.Xml.dll"));
         Assert.Contains(d.GetAssemblies(), a => a.GetName().Name == "System.Xml");
      }
      finally {
         AppDomain.Unload(d);
      }
   }

   [Fact]
   public void GivesTypesTheirFlagsBasesAndNestedTypes() {
      del_GetTypeFlags flags = E<del_GetTypeFlags>("GetTypeFlags");
      Assert.Equal(2u, flags(ref *apl.Block, E<del_GetTypeOf>("GetTypeOf")(ref *apl.Block, null, S("System.String"))));
      Assert.Equal(1u, flags(ref *apl.Block, Save(typeof(IList))));
      Assert.Equal(0u, flags(ref *apl.Block, Save(typeof(ArrayList))));
      del_GetBaseImplementation bas = E<del_GetBaseImplementation>("GetBaseImplementation");
      // With an object handle the entry returns the base type of the object's class. With no
      // object, it returns the base of the type handle given.
      Assert.Equal(typeof(object), Saved(bas(ref *apl.Block, Save(new ArrayList()), null)));
      Assert.Equal(typeof(Shadowed), Saved(bas(ref *apl.Block, null, Save(typeof(Shadowing)))));
      // GetMyType reads the name 28 bytes into the block that word 7 of the name's pocket points to.
      Pocket* nsr = Interpreter.GetPocket(8);
      byte* block = (byte*)Interpreter.Alloc(64);
      nsr[7].word = (int)block;
      del_GetMyType my = E<del_GetMyType>("GetMyType");
      // With a type handle the name is looked up as a type nested in Environment. With no type but
      // an assembly list, it is looked up as a full type name.
      Put(block + 28, "SpecialFolder");
      Assert.Equal(typeof(Environment.SpecialFolder), Saved(my(ref *apl.Block, Save(typeof(Environment)), null, nsr)));
      Put(block + 28, "System.Text.StringBuilder");
      Assert.Equal(typeof(StringBuilder), Saved(my(ref *apl.Block, null, Load(null, null, "mscorlib.dll"), nsr)));
   }

   [Fact]
   public void MatchesInterfaceMethodsInClasses() {
      del_ClassImplementsMember impl = E<del_ClassImplementsMember>("ClassImplementsMember");
      // Add is found for ArrayList against IList but not for String, which does not implement
      // IList.
      Assert.True(impl(ref *apl.Block, Save(typeof(ArrayList)), Save(typeof(IList)), (byte*)S("Add"), 3));
      Assert.False(impl(ref *apl.Block, Save(typeof(string)), Save(typeof(IList)), (byte*)S("Add"), 3));
      del_IsInterfaceMethod im = E<del_IsInterfaceMethod>("IsInterfaceMethod");
      // IsInterfaceMethod returns 0 for a name the interface does not have.
      Assert.Equal(7, im(ref *apl.Block, Save(typeof(IList)), S("Add")));
      Assert.Equal(0, im(ref *apl.Block, Save(typeof(IList)), S("NoSuch")));
   }

   [Fact]
   public void HandsTheInterpreterTheTypesOfAssemblies() {
      string xml = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "System.Xml.dll");
      del_LoadAssembly load = E<del_LoadAssembly>("LoadAssembly");
      // Only the entries added after this point are counted, because earlier tests may already
      // have filled Types.
      int before = apl.Types.Count;
      // Loading with 1 reports every exported type of System.Xml together with its assembly name.
      // Loading it again with 0 still returns 1 but adds nothing, and a missing file returns 0.
      Assert.Equal(1, load(ref *apl.Block, S(xml), 1));
      List<KeyValuePair<string, string>> got = apl.Types.Skip(before).ToList();
      Assert.Equal(typeof(XmlDocument).Assembly.GetExportedTypes().Length, got.Count);
      Assert.Contains(new KeyValuePair<string, string>("System.Xml.XmlDocument", "System.Xml"), got);
      before = apl.Types.Count;
      Assert.Equal(1, load(ref *apl.Block, S(xml), 0));
      Assert.Equal(0, load(ref *apl.Block, S("/no/such.dll"), 1));
      Assert.Equal(before, apl.Types.Count);
      del_InstallMetaDataForType install = E<del_InstallMetaDataForType>("InstallMetaDataForType");
      // Reports every exported type of the assembly that holds the named type and returns their
      // count. An unknown name gives 0.
      Assert.Equal(typeof(object).Assembly.GetExportedTypes().Length, install(ref *apl.Block, S("System.Text.StringBuilder")));
      Assert.Equal("mscorlib", apl.Types.Last().Value);
      Assert.Equal(0, install(ref *apl.Block, S("No.Such.Type")));
      before = apl.Types.Count;
      // ListAllMetaData returns how many type entries it added, and they include this test
      // assembly's own types.
      int all = E<del_ListAllMetaData>("ListAllMetaData")(ref *apl.Block);
      Assert.Equal(apl.Types.Count - before, all);
      Assert.Contains(new KeyValuePair<string, string>("TypeTests", "Telsalin.Tests"), apl.Types.Skip(before));
   }

   [Fact]
   public void DescribesTheMembersOfAnObject() {
      void* sb = Save(new StringBuilder());
      int syn;
      object list;
      // The kind codes follow MemberTypes: 8 for a method, whose overloads are saved as a list, 16
      // for a property, with a PropertyInfo array, and 0 for an unknown name.
      Assert.Equal(8, IsMember(sb, null, "Append", out syn, out list));
      Assert.Equal(7, syn);
      Assert.Equal("Append", Module1.MethodName(Module1.SaveObject(list)));
      Assert.Equal(16, IsMember(sb, null, "Length", out syn, out list));
      Assert.Equal(4, syn);
      Assert.IsType<PropertyInfo[]>(list);
      Assert.Equal(0, IsMember(sb, null, "NoSuch", out syn, out list));
      // Int32 Length is 12 characters. With a 6-byte buffer only Int32 and the terminator fit, but
      // 12 is still returned. An unknown name returns 0 and leaves the input name in place.
      Assert.Equal("12:Int32 Length", Desc(sb, "Length", 64, 0));
      Assert.Equal("12:Int32", Desc(sb, "Length", 6, 1));
      Assert.Equal("0:NoSuch", Desc(sb, "NoSuch", 64, 1));
      int overloads = typeof(StringBuilder).GetMember("Append").Length;
      // With full 0, Append is described on one line. With full 1 there is one line for each
      // overload.
      Assert.Single(Desc(sb, "Append", 8192, 0).Split('\n'));
      Assert.Equal(overloads, Desc(sb, "Append", 8192, 1).Split('\n').Length);
      Assert.Equal(32769u, E<del_GetMemberFlags>("GetMemberFlags")(ref *apl.Block, Save(typeof(StringBuilder)), (byte*)S("ToString"), 8));
      Assert.Equal(65u, E<del_GetMemberFlags>("GetMemberFlags")(ref *apl.Block, Save(typeof(Uri)), (byte*)S("EscapeDataString"), 16));
      del_NameIsEvent ev = E<del_NameIsEvent>("NameIsEvent");
      // NameIsEvent gives 1 for Component's Disposed event and 0 for a method name.
      Assert.Equal(1, ev(ref *apl.Block, Save(new Component()), null, S("Disposed")));
      Assert.Equal(0, ev(ref *apl.Block, sb, null, S("Append")));
   }

   [Fact]
   public void KindsOfMembersAndWhichOnesCount() {
      void* d = Save(new Shadowing());
      int syn;
      object list;
      // Only Shadowing's own M is listed, not the base M that it hides.
      Assert.Equal(8, IsMember(d, null, "M", out syn, out list));
      Assert.Equal(typeof(Shadowing), ((MethodBase[])list).Single().DeclaringType);
      Assert.Equal(3, syn);
      Assert.Equal(4, IsMember(d, null, "F", out syn, out list));
      Assert.Equal(4, syn);
      Assert.Equal("F", ((FieldInfo[])list)[0].Name);
      Assert.Equal(16, IsMember(d, null, "Item", out syn, out list));
      Assert.Equal(6, syn);
      Assert.Equal(2, IsMember(d, null, "E", out syn, out list));
      Assert.Equal(0, syn);
      Assert.IsType<EventInfo[]>(list);
      // The private Hidden is found only when flags is 1.
      Assert.Equal(0, IsMember(d, null, "Hidden", out syn, out list));
      Assert.Equal(8, IsMember(d, null, "Hidden", out syn, out list, 1));
      void* t = Save(typeof(Shadowing));
      // With only a type handle, the instance method M is not found but the static S is.
      Assert.Equal(0, IsMember(null, t, "M", out syn, out list));
      Assert.Equal(8, IsMember(null, t, "S", out syn, out list));
      Assert.Equal(1, syn);
   }

   /// <summary>
   /// The kinds are MemberTypes bits, ORed with the instance bits in the same int. The entry
   /// returns a pocket that is read back as an array of name strings.
   /// </summary>
   static string[] Members(void* handle, void* type, MemberTypes kinds, int nonPublic = 0, int instance = 0) {
      Pocket* p = E<del_GetMembers>("GetMembers")(ref *apl.Block, handle, type, (int)kinds | instance, nonPublic);
      return ((object[])Interpreter.Read(p)).Cast<string>().ToArray();
   }

   [Fact]
   public void ListsTheMembersOfATypeOnce() {
      // Append appears once despite its overloads, and the private field m_ChunkChars is left out.
      string[] names = Members(Save(new StringBuilder()), null, MemberTypes.Method | MemberTypes.Property);
      Assert.Single(names, "Append");
      Assert.Contains("Length", names);
      Assert.DoesNotContain("m_ChunkChars", names);
      void* t = Save(typeof(Shadowing));
      // Without the instance bits, only the static S remains once Object's methods are taken away.
      // int.MinValue adds instance members, and nonPublic 1 adds the private Hidden as well.
      Assert.Equal(new[] { "S" }, Members(null, t, MemberTypes.Method).Except(typeof(object).GetMethods().Select(m => m.Name)));
      Assert.Contains("M", Members(null, t, MemberTypes.Method, 0, int.MinValue));
      Assert.Contains("Hidden", Members(null, t, MemberTypes.Method, 1, int.MinValue));
      Assert.Equal(new[] { "F" }, Members(null, t, MemberTypes.Field, 0, int.MinValue));
   }

   [Fact]
   public void LeavesOutTheBridgesOwnMembers() {
      TypeBuilder tb = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Ours"), AssemblyBuilderAccess.Run)
         .DefineDynamicModule("Ours").DefineType("Ours", TypeAttributes.Public);
      // A public method named $BASEM is left out of the listing, while M is kept.
      foreach (string name in new[] { "$BASEM", "M" })
         tb.DefineMethod(name, MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes).GetILGenerator().Emit(OpCodes.Ret);
      Assert.Equal(new[] { "M" }, Members(null, Save(tb.CreateType()), MemberTypes.Method).Except(typeof(object).GetMethods().Select(m => m.Name)));
   }

   [Fact]
   public void GivesTheClassTree() {
      LOCALP* r = Interpreter.Local(null);
      // For an ArrayList, the first level holds the class and its interfaces and the second level
      // holds Object. Both sides are sorted so that only membership is compared.
      Assert.Equal(1, E<del_GetClassTree>("GetClassTree")(ref *apl.Block, Save(new ArrayList()), null, r));
      object[] tree = (object[])Interpreter.Read(r->lp);
      Assert.Equal(new object[] { "System.Collections.ArrayList", "System.Collections.IList", "System.Collections.ICollection", "System.Collections.IEnumerable", "System.ICloneable" }.OrderBy(s => s), ((object[])tree[0]).OrderBy(s => s));
      Assert.Equal(new object[] { "System.Object" }, (object[])tree[1]);
      Assert.Equal(2, tree.Length);
      // For a MemoryStream type handle, the first level holds only the class name.
      Assert.Equal(new object[] { "System.IO.MemoryStream" }, ((object[])Interpreter.Read(Call(r, typeof(MemoryStream))))[0]);
   }

   static Pocket* Call(LOCALP* r, Type t) {
      E<del_GetClassTree>("GetClassTree")(ref *apl.Block, null, Save(t), r);
      return r->lp;
   }

   [Fact]
   public void GivesTheStackLineByLine() {
      del_GetNthStackSection nth = E<del_GetNthStackSection>("GetNthStackSection");
      List<string> lines = new List<string>();
      // Sections are asked for by index until the entry returns null, with the list's count
      // serving as the next index.
      for (Pocket* p; (p = nth(ref *apl.Block, lines.Count)) != null;)
         lines.Add((string)Interpreter.Read(p));
      Assert.Contains(lines, l => l.Contains("GivesTheStackLineByLine"));
      // A negative index gives null.
      Assert.True(nth(ref *apl.Block, -1) == null);
   }
}
