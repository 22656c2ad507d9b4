/*
 * Converts between .NET values and pockets through the delObjectToPock and delPockToType entries,
 * with objects and types passed as saved handles. Each test gets its own interpreter, started in
 * the constructor. Further tests cover how ScoreArguments ranks overloads, reading a Unicode file,
 * sorting handle arrays, enumerators, operators run as the types' methods, and whether a method's
 * result is kept as an object or given as data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Stubs;
using Xunit;

public unsafe class ConversionTests {
   readonly Interpreter apl = new Interpreter();

   public ConversionTests() {
      apl.Start();
   }

   Pocket* ToPock(object v) {
      return apl.Entry<del_delObjectToPock>("delObjectToPock")(ref *apl.Block, Module1.SaveObject(v), 1);
   }

   object ToType(Pocket* p, Type t) {
      return Module1.GetSavedObject(apl.Entry<del_delPockToType>("delPockToType")(ref *apl.Block, p, Module1.SaveObject(t)));
   }

   /// <summary>
   /// Returns whatever the conversion throws, or null when it succeeds.
   /// </summary>
   Exception Refused(Pocket* p, Type t) {
      try {
         ToType(p, t);
         return null;
      }
      catch (Exception e) {
         return e;
      }
   }

   [Fact]
   public void ValuesGoToPocketsAndComeBackEqual() {
      object o = new object();
      // Each case gives the value, what Read should show (null to skip, as the nested case holds a
      // plain object), and the expected element type.
      var cases = new (object value, object seen, int eltype)[] {
         ("a←b", "a←b", Interpreter.Char),
         ('⍴', '⍴', Interpreter.Char),
         (true, true, Interpreter.Bool),
         (new[] { true, false, true, true, false, false, false, false, true }, new[] { true, false, true, true, false, false, false, false, true }, Interpreter.Bool),
         ((sbyte)-5, -5, Interpreter.Int8),
         ((short)300, 300, Interpreter.Int16),
         (70000, 70000, Interpreter.Int32),
         (2.5, 2.5, Interpreter.Double),
         (new[,] { { 1, 2, 3 }, { 4, 5, 6 } }, new[,] { { 1, 2, 3 }, { 4, 5, 6 } }, Interpreter.Int32),
         (new object[] { "ab", 3, new[] { 1.5, 2.5 }, o }, null, Interpreter.Nested),
      };
      foreach (var c in cases) {
         Pocket* p = ToPock(c.value);
         Assert.Equal(c.eltype, Interpreter.ElementType(p));
         if (c.seen != null)
            Assert.Equal(c.seen, Interpreter.Read(p));
         // Converting back to the value's own type must give an equal value.
         Assert.Equal(c.value, ToType(p, c.value.GetType()));
      }
      object[] nested = (object[])Interpreter.Read(ToPock(cases[9].value));
      Assert.Equal(new object[] { "ab", 3, new[] { 1.5, 2.5 } }, nested.Take(3));
      // The fourth item, a plain object, comes back as a Ref whose handle leads to the same
      // instance.
      Assert.Same(o, Module1.GetSavedObject((void*)((Ref)nested[3]).Handle));
      Assert.Equal(new[] { 2, 3 }, Interpreter.Shape(ToPock(cases[8].value)));
   }

   [Fact]
   public void ObjectsGoAsReferencesAndComeBackTheSame() {
      StringBuilder sb = new StringBuilder();
      Pocket* p = ToPock(sb);
      Assert.Same(sb, ToType(p, typeof(StringBuilder)));
      // PockToObject gives the same instance that ToType does.
      Assert.Same(sb, Module1.PockToObject(apl.Block, p));
      // Each reference has a handle of its own: the interpreter frees one, the object goes again.
      Assert.Equal(1, apl.Entry<del_Destroy>("Destroy")((void*)((Ref)Interpreter.Read(p)).Handle, 0));
      Assert.Same(sb, ToType(ToPock(sb), typeof(StringBuilder)));
      // Enums and Decimal stay objects; null is the reference 0.
      Assert.Equal(DayOfWeek.Friday, ToType(ToPock(DayOfWeek.Friday), typeof(DayOfWeek)));
      Assert.IsType<Ref>(Interpreter.Read(ToPock(2.5m)));
      Assert.Equal(new Ref(0), Interpreter.Read(ToPock(null)));
      Assert.Null(ToType(ToPock(null), typeof(string)));
   }

   [Fact]
   public void EachElementTypeReachesEachTargetFamily() {
      // Each case pairs a pocket's value with a target type and the value expected there.
      var cases = new (object value, Type target, object expected)[] {
         ("abc", typeof(string), "abc"),
         ("abc", typeof(char[]), new[] { 'a', 'b', 'c' }),
         ("abc", typeof(object[]), new object[] { 'a', 'b', 'c' }),
         ('q', typeof(char), 'q'),
         (new[,] { { 'a', '⍴' }, { '←', 'd' } }, typeof(char[,]), new[,] { { 'a', '⍴' }, { '←', 'd' } }),
         (new[] { true, false, true }, typeof(int[]), new[] { 1, 0, 1 }),
         (new[] { true, false, true }, typeof(double[]), new[] { 1.0, 0, 1 }),
         (true, typeof(int), 1),
         (true, typeof(double), 1.0),
         (true, typeof(FileAttributes), FileAttributes.ReadOnly),
         (5, typeof(short), (short)5),
         (5, typeof(byte), (byte)5),
         (5, typeof(long), 5L),
         (5, typeof(DayOfWeek), DayOfWeek.Friday),
         (new[] { 300, -2 }, typeof(short[]), new short[] { 300, -2 }),
         (300, typeof(ushort), (ushort)300),
         (new[] { 70000, 1 }, typeof(uint[]), new uint[] { 70000, 1 }),
         (70000, typeof(double), 70000.0),
         (2.5, typeof(float), 2.5f),
         (new[,] { { 2.5, 1 } }, typeof(double[,]), new[,] { { 2.5, 1.0 } }),
         (new object[] { "ab", "cd" }, typeof(string[]), new[] { "ab", "cd" }),
         (new object[] { "ab", 2.5, 'c' }, typeof(object), new object[] { "ab", 2.5, 'c' }),
      };
      foreach (var c in cases)
         Assert.Equal(c.expected, ToType(Interpreter.Make(c.value), c.target));
      // The pocket's own value: integers of every width are Int32; a nested scalar is its item.
      Assert.Equal(new[] { 1, 300 }, Module1.PockToObject(apl.Block, Interpreter.Make(new[] { 1, 300 })));
      // A rank-0 nested pocket holding "ab", built by hand.
      Pocket* s = Interpreter.NewArray(Interpreter.Nested, new int[0]);
      ((int*)Interpreter.Data(s))[0] = (int)Interpreter.Make("ab");
      Assert.Equal("ab", ToType(s, typeof(string)));
   }

   [Fact]
   public void ConversionsTheCodeRefusesGiveTheirError() {
      // 2.5 is refused as int rather than truncated; a plain object is refused as a StringBuilder.
      Assert.IsType<TelsalinNoConversionException>(Refused(Interpreter.Make(2.5), typeof(int)));
      Assert.IsType<TelsalinNoConversionException>(Refused(ToPock(new object()), typeof(StringBuilder)));
      // ToPock itself throws, since the character is not in the interpreter's table.
      Assert.Throws<TelsalinNoConversionException>(() => ToPock("\u4e00"));
   }

   /// <summary>
   /// Ranks StringBuilder's one-parameter Append overloads by score, highest first, and gives the
   /// parameter type of the winner.
   /// </summary>
   Type Best(object arg) {
      return typeof(StringBuilder).GetMethods().Where(m => m.Name == "Append" && m.GetParameters().Length == 1)
         .OrderByDescending(m => Module1.ScoreArguments(apl.Block, Interpreter.Make(arg), m.GetParameters()))
         .First().GetParameters()[0].ParameterType;
   }

   [Fact]
   public void ScoresOrderTheOverloads() {
      Assert.Equal(typeof(double), Best(2.5));
      Assert.Equal(typeof(string), Best("abc"));
      Assert.Equal(typeof(char), Best('c'));
      Assert.Equal(typeof(bool), Best(true));
      // 5, 300 and 70000 make Int8, Int16 and Int32 pockets, yet each picks the int overload.
      foreach (int i in new[] { 5, 300, 70000 })
         Assert.Equal(typeof(int), Best(i));
      // A pair the converters refuse scores 0 and rules the overload out.
      ParameterInfo[] ints = typeof(Math).GetMethod("Max", new[] { typeof(int), typeof(int) }).GetParameters();
      // 2.5 cannot go to int, so the pair scores 0.
      Assert.Equal(0, Module1.ScoreArguments(apl.Block, Interpreter.Make(new[] { 2.5, 1 }), ints));
      // 70000 is above short.MaxValue, so Abs(short) scores 0.
      Assert.Equal(0, Module1.ScoreArguments(apl.Block, Interpreter.Make(70000), typeof(Math).GetMethod("Abs", new[] { typeof(short) }).GetParameters()));
   }

   [Fact]
   public void ReadUnicodeFileGivesACharacterVector() {
      string f = Path.GetTempFileName();
      // Written with a byte order mark.
      File.WriteAllText(f, "a←b⍴", new UTF8Encoding(true));
      del_ReadUnicodeFile read = apl.Entry<del_ReadUnicodeFile>("ReadUnicodeFile");
      Assert.Equal("a←b⍴", Interpreter.Read(read(ref *apl.Block, Interpreter.Str(f), -1)));
      // A missing file gives null.
      Assert.True(read(ref *apl.Block, Interpreter.Str(f + ".none"), -1) == null);
   }

   [Fact]
   public void SortRefArraySortsByTheTypesOperators() {
      DateTime[] ds = { new DateTime(2020, 5, 1), new DateTime(2019, 1, 1), new DateTime(2021, 3, 3) };
      void** hs = stackalloc void*[3];
      del_SortRefArray sort = apl.Entry<del_SortRefArray>("SortRefArray");
      // up 1 sorts ascending and 0 descending; the handles are saved again on each pass because
      // sort reorders hs in place.
      foreach (int up in new[] { 1, 0 }) {
         for (int i = 0; i < 3; i++)
            hs[i] = Module1.SaveObject(ds[i]);
         Assert.Equal(1, sort(ref *apl.Block, hs, 3, up));
         DateTime[] got = Enumerable.Range(0, 3).Select(i => (DateTime)Module1.GetSavedObject(hs[i])).ToArray();
         Assert.Equal(up != 0 ? ds.OrderBy(d => d) : ds.OrderByDescending(d => d), got);
      }
      hs[0] = Module1.SaveObject(new object());
      hs[1] = Module1.SaveObject(new object());
      // Plain objects give no ordering, so sort returns 0.
      Assert.Equal(0, sort(ref *apl.Block, hs, 2, 1));
   }

   [Fact]
   public void EnumeratorsGiveTheItemsAsPockets() {
      void* list = Module1.SaveObject(new List<string> { "a", "bc" });
      del_EnumeratorCreate create = apl.Entry<del_EnumeratorCreate>("EnumeratorCreate");
      void* e = create(ref *apl.Block, list);
      LOCALP* lp = Interpreter.Local(null);
      del_EnumeratorGetNext next = apl.Entry<del_EnumeratorGetNext>("EnumeratorGetNext");
      Assert.Equal(1, next(ref *apl.Block, e, lp));
      Assert.Equal("a", Interpreter.Read(lp->lp));
      Assert.Equal(1, next(ref *apl.Block, e, lp));
      // The 0 at the end leaves the last item, "bc", in lp.
      Assert.Equal(0, next(ref *apl.Block, e, lp));
      Assert.Equal("bc", Interpreter.Read(lp->lp));
      // GetAll returns the count, 2, and the items as one vector.
      Assert.Equal(2, apl.Entry<del_EnumeratorGetAll>("EnumeratorGetAll")(ref *apl.Block, create(ref *apl.Block, list), lp));
      Assert.Equal(new object[] { "a", "bc" }, Interpreter.Read(lp->lp));
      // An object that is not enumerable gives null.
      Assert.True(create(ref *apl.Block, Module1.SaveObject(new object())) == null);
   }

   /// <summary>
   /// Runs fn's table code on the left and right handles, absent ones as null, with data as an
   /// extra pocket. A 0 return gives "none"; a Ref result is turned back into its object.
   /// </summary>
   object Operate(char fn, object l, object r, Pocket* data = null) {
      LOCALP* res = Interpreter.Local(null);
      int done = apl.Entry<del_RunOperator>("RunOperator")(ref *apl.Block, Interpreter.Local(data),
         l == null ? null : Module1.SaveObject(l), r == null ? null : Module1.SaveObject(r), res, Interpreter.Code(fn));
      return done == 0 ? "none" : Interpreter.Read(res->lp) is Ref h ? Module1.GetSavedObject((void*)h.Handle) : Interpreter.Read(res->lp);
   }

   [Fact]
   public void OperatorsRunTheTypesMethods() {
      TimeSpan a = TimeSpan.FromHours(1), b = TimeSpan.FromMinutes(5);
      Assert.Equal(a + b, Operate('+', a, b));
      Assert.Equal(true, Operate('>', a, b));
      Assert.Equal(FileAttributes.ReadOnly | FileAttributes.Hidden, Operate('+', FileAttributes.ReadOnly, FileAttributes.Hidden));
      // The left is 2.5m and the data is 3: 2.5 × 3 = 7.5.
      Assert.Equal(7.5m, Operate('×', 2.5m, null, Interpreter.Make(3)));
      // The right is 2.5m and the data is 3: 3 − 2.5 = 0.5.
      Assert.Equal(0.5m, Operate('-', null, 2.5m, Interpreter.Make(3)));
      // Two plain objects have no +, and TimeSpan has no ⍴, so each gives "none".
      Assert.Equal("none", Operate('+', new object(), new object()));
      Assert.Equal("none", Operate('⍴', a, b));
      LOCALP* lp = Interpreter.Local(null);
      // The one-argument form: '-' negates the hour.
      Assert.Equal(1, apl.Entry<del_RunmOperator>("RunmOperator")(ref *apl.Block, lp, Module1.SaveObject(a), Interpreter.Code('-')));
      Assert.Equal(-a, Module1.GetSavedObject((void*)((Ref)Interpreter.Read(lp->lp)).Handle));
   }

   [Fact]
   public void MethodResultsAreKeptAsObjectsOrGivenAsData() {
      // saved is 1 where the result stays an object (the builder, an enum) and 0 where it is given
      // as data (a string, a char array).
      var calls = new (object on, MethodInfo m, object[] args, int saved)[] {
         (new StringBuilder(), typeof(StringBuilder).GetMethod("Append", new[] { typeof(string) }), new object[] { "x" }, 1),
         ("abc", typeof(string).GetMethod("ToUpper", new Type[0]), new object[0], 0),
         ("abc", typeof(string).GetMethod("ToCharArray", new Type[0]), new object[0], 0),
         (DateTime.Now, typeof(DateTime).GetProperty("DayOfWeek").GetGetMethod(), new object[0], 1),
      };
      foreach (var c in calls) {
         // object_id carries the arguments, class_id a saved array holding the single method, and
         // instance the target.
         tagNET_FROM_APL* req = (tagNET_FROM_APL*)Interpreter.Alloc(sizeof(tagNET_FROM_APL));
         ((tagNET_FROM_APL1*)req)->object_id = (int)Module1.SaveObject(c.args);
         ((tagNET_FROM_APL1*)req)->class_id = (int)Module1.SaveObject(new object[] { c.m });
         ((tagNET_FROM_APL1*)req)->instance = (int)Module1.SaveObject(c.on);
         Module1._InvokeMethodMatch(apl.Block, req);
         // native_pointer and return_object must both match the expected saved flag.
         Assert.Equal(c.saved, req->native_pointer);
         Assert.Equal(c.saved, req->return_object);
      }
   }
}
