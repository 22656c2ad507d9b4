/*
 * Checks the event and delegate entries: binding and removing interpreter functions as handlers of
 * .NET events, raising events from the interpreter side, making delegates from interpreter
 * functions, and showing exceptions. The constructor starts the interpreter and defines F, which
 * records its right argument in seen, and G, which records the string G. Each test can then read
 * back which handler ran and with what. A saved Hashtable handle goes with each SetEventHandler
 * and RemoveAllEvents call and is empty once the last handler is taken off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using Stubs;
using Xunit;

/// <summary>
/// Event with two arguments; Fire calls it only while a handler is bound.
/// </summary>
public class Pinger {
   public event Action<int, string> Ping;
   public void Fire(int n, string s) { if (Ping != null) Ping(n, s); }
}

public unsafe class EventTests {
   readonly Interpreter apl = new Interpreter();
   readonly List<object> seen = new List<object>();

   public EventTests() {
      apl.Start();
      apl.Define("F", (l, r) => { seen.Add(Interpreter.Read(r)); return null; });
      apl.Define("G", (l, r) => { seen.Add("G"); return null; });
   }

   /// <summary>
   /// Binds the interpreter function fn to event ev of the saved object h and records it in map. It
   /// gives 1 when bound and 0 when the object has no such event, as Pong shows.
   /// </summary>
   int SetHandler(void* h, void* map, string ev, string fn) {
      return apl.Entry<del_SetEventHandler>("SetEventHandler")(ref *apl.Block, h, 0, map, 0, 0, Interpreter.Str(ev), Interpreter.Str(fn));
   }

   [Fact]
   public void AnEventRunsItsInterpreterFunctionUntilTheEventsAreRemoved() {
      var o = new Pinger();
      void* h = Module1.SaveObject(o), map = Module1.SaveObject(new Hashtable());
      Assert.Equal(1, SetHandler(h, map, "Ping", "F"));
      // Firing from .NET runs F with both event arguments as one array.
      o.Fire(7, "ab");
      // RaiseEvent returns 0 when the handlers ran without error.
      Assert.Equal(0, apl.Entry<del_RaiseEvent>("RaiseEvent")(ref *apl.Block, h, Interpreter.Str("Ping"), Interpreter.Local(Interpreter.Make(new object[] { 8, "cd" }))));
      apl.Entry<del_RemoveAllEvents>("RemoveAllEvents")(ref *apl.Block, h, map);
      // After RemoveAllEvents, the firing with 9 adds nothing to seen.
      o.Fire(9, "ef");
      Assert.Equal(new object[] { new object[] { 7, "ab" }, new object[] { 8, "cd" } }, seen);
   }

   [Fact]
   public void ANewHandlerReplacesTheOldAndAnEmptyNameTakesItOff() {
      var o = new Pinger();
      void* h = Module1.SaveObject(o), map = Module1.SaveObject(new Hashtable());
      Assert.Equal(0, SetHandler(h, map, "Pong", "F"));
      SetHandler(h, map, "Ping", "F");
      // Binding G replaces F, so only G runs for the firing with 1.
      SetHandler(h, map, "Ping", "G");
      o.Fire(1, "a");
      // An empty function name unbinds the event and removes its map entry.
      SetHandler(h, map, "Ping", "");
      o.Fire(2, "b");
      Assert.Equal(new object[] { "G" }, seen);
      Assert.Empty((Hashtable)Module1.GetSavedObject(map));
   }

   [Fact]
   public void AnEventWithARaiseMethodIsRaisedThroughGetEventArgsAndCallEvent() {
      // Dynamic type whose Ping event has only a raise method, which stores its argument in the
      // Seen field.
      TypeBuilder tb = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Raised"), AssemblyBuilderAccess.Run).DefineDynamicModule("Raised").DefineType("Raised", TypeAttributes.Public);
      FieldBuilder f = tb.DefineField("Seen", typeof(int), FieldAttributes.Public);
      MethodBuilder raise = tb.DefineMethod("raise_Ping", MethodAttributes.Public, null, new[] { typeof(int) });
      ILGenerator il = raise.GetILGenerator();
      il.Emit(OpCodes.Ldarg_0);
      il.Emit(OpCodes.Ldarg_1);
      il.Emit(OpCodes.Stfld, f);
      il.Emit(OpCodes.Ret);
      tb.DefineEvent("Ping", EventAttributes.None, typeof(Action<int>)).SetRaiseMethod(raise);
      object o = Activator.CreateInstance(tb.CreateType());
      void* h = Module1.SaveObject(o), args, method, result;
      // GetEventArgs builds the argument array from 42 and picks the method; CallEvent invokes it,
      // and Seen becomes 42.
      Assert.Equal(0, apl.Entry<del_GetEventArgs>("GetEventArgs")(ref *apl.Block, h, Interpreter.Str("Ping"), Interpreter.Local(Interpreter.Make(42)), &args, &method));
      Assert.Equal(0, Module1.CallEvent(apl.Block, h, args, method, &result));
      Assert.Equal(42, o.GetType().GetField("Seen").GetValue(o));
   }

   [Fact]
   public void DelegatesMadeFromInterpreterFunctionsServeFindAllAndSort() {
      apl.Define("Even", (l, r) => Interpreter.Make((int)Interpreter.Read(r) % 2 == 0));
      // Down compares the second item with the first, so Sort puts the list in descending order.
      apl.Define("Down", (l, r) => { var a = (object[])Interpreter.Read(r); return Interpreter.Make(((int)a[1]).CompareTo((int)a[0])); });
      var list = new List<int> { 3, 8, 1, 6, 5 };
      // delPockToType takes a function pocket and a saved Type and gives back a saved Predicate.
      var even = (Predicate<int>)Module1.GetSavedObject(apl.Entry<del_delPockToType>("delPockToType")(ref *apl.Block, Interpreter.FunctionPocket("Even"), Module1.SaveObject(typeof(Predicate<int>))));
      Assert.Equal(new[] { 8, 6 }, list.FindAll(even));
      // CreateDelegate takes an object array whose third item names the function.
      list.Sort((Comparison<int>)Module1.CreateDelegate(apl.Block, typeof(Comparison<int>), new object[] { 0, 0, "Down" }));
      Assert.Equal(new[] { 8, 6, 5, 3, 1 }, list);
   }

   [Fact]
   public void AnInterpreterErrorInADelegateIsThrownWithItsNumber() {
      apl.Define("Bad", (l, r) => { throw new InvalidOperationException(); });
      var run = (Action)Module1.CreateDelegate(apl.Block, typeof(Action), new object[] { 0, 0, "Bad" });
      // The thrown exception carries Interpreter.DomainError as its number.
      Assert.Equal(Interpreter.DomainError, Assert.Throws<TelsalinNet.TelsalinException>(run).Error);
   }

   [Fact]
   public void DisplayExceptionShowsTheMessagesAndOnRequestTheStack() {
      var display = apl.Entry<del_DisplayException>("DisplayException");
      display(ref *apl.Block, Module1.SaveObject(new Exception("outer", new ArgumentException("inner"))), 0);
      // With 0, each message line is shown, the outer exception and then the inner one.
      Assert.Equal("System.Exception: outer\nSystem.ArgumentException: inner\n", apl.Session.ToString());
      apl.Session.Clear();
      void* e = apl.Entry<del_CreateTelsalinException>("CreateTelsalinException")(ref *apl.Block, Interpreter.DomainError, (byte*)Interpreter.Str("DOMAIN ERROR"), (byte*)Interpreter.Str("F[2]"), (byte*)Interpreter.Str("x/0"));
      display(ref *apl.Block, e, 1);
      // With 1, the F[2] text follows the message, and x/0 is not shown.
      Assert.Equal("TelsalinNet.TelsalinException: DOMAIN ERROR\nF[2]\n", apl.Session.ToString());
   }

   [Fact]
   public void AnExceptionInARaisedEventReachesTheInterpreter() {
      var o = new Pinger();
      o.Ping += (n, s) => { throw new InvalidOperationException("no " + s); };
      int rc = apl.Entry<del_RaiseEvent>("RaiseEvent")(ref *apl.Block, Module1.SaveObject(o), Interpreter.Str("Ping"), Interpreter.Local(Interpreter.Make(new object[] { 1, "way" })));
      // A nonzero result is a saved handle to the handler's exception.
      Assert.Equal("no way", ((Exception)Module1.GetSavedObject((void*)rc)).Message);
   }
}
