/*
 * Drives the thread bridge in two ways. First, a .NET thread created for an interpreter thread map
 * runs the requests that apl.Run hands it and reports results, signals and exceptions back through
 * the map. Second, ToTelsalin calls interpreter functions from .NET code, and callers on other
 * threads wait while the interpreter is busy. NewThread and Class start the interpreter before
 * building these. The entered event lets a test wait until a blocked call has really begun, and
 * Target is the field that a set-field request writes.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Stubs;
using TelsalinNet;
using Xunit;

public unsafe class ThreadTests {
   public object Target;
   static readonly ManualResetEvent entered = new ManualResetEvent(false);

   /// <summary>
   /// Signals entered and then blocks forever, so its call can only end when its thread is aborted.
   /// </summary>
   static void Wait() {
      entered.Set();
      Thread.Sleep(Timeout.Infinite);
   }

   static ThreadMap* NewThread(Interpreter apl) {
      apl.Start();
      ThreadMap* map = Interpreter.NewThreadMap();
      Assert.Equal(1, apl.Entry<del_CreateNetThread>("CreateNetThread")(ref *apl.Block, map));
      return map;
   }

   static ToTelsalin Class(Interpreter apl) {
      apl.Start();
      apl.Define("Add", (l, r) => { object[] a = (object[])Interpreter.Read(r); return Interpreter.Make((int)a[0] + (int)a[1]); });
      // Passes the interpreter block address and its thunks. The 3 is the value that apl.This
      // takes when a call passes 0 as its object, as the later asserts show.
      return new ToTelsalin((int)apl.Block, apl.Thunks, 3, 0);
   }

   [Fact]
   public void ANetThreadRunsTheInterpretersRequestsUntilItIsAborted() {
      Interpreter apl = new Interpreter();
      ThreadMap* map = NewThread(apl);
      ThreadSync ts = (ThreadSync)Module1.GetSavedObject((void*)map->thread_obj);
      // Each Run hands one request to the bridge thread. Here the request stores the running
      // thread as the result, and that thread must be the ThreadSync's own thread.
      apl.Run(map, m => Module1.SetRequestResult(m, Thread.CurrentThread));
      Assert.Same(ts._thread, Module1.GetSavedObject((void*)map->rslt_obj));
      Assert.NotEqual(0, map->del_thunks);
      ThreadTests o = new ThreadTests();
      void* h = Module1.SaveObject(o), f = Module1.SaveObject(new[] { typeof(ThreadTests).GetField("Target") });
      apl.Run(map, m => Module1._SetField(apl.Block, h, f, Interpreter.Local(Interpreter.Make(5)), m));
      Assert.Equal(5, o.Target);
      Assert.Equal(0, map->SIGNAL);
      // Setting the static readonly event field to a string fails. The request then ends with a
      // nonzero SIGNAL and leaves an exception handle in rexc_obj.
      f = Module1.SaveObject(new[] { typeof(ThreadTests).GetField("entered", BindingFlags.NonPublic | BindingFlags.Static) });
      apl.Run(map, m => Module1._SetField(apl.Block, h, f, Interpreter.Local(Interpreter.Make("x")), m));
      Assert.Equal(90, map->SIGNAL);
      Assert.IsAssignableFrom<Exception>(Module1.GetSavedObject((void*)map->rexc_obj));
      // AbortNetThread ends the thread and clears thread_obj in the map.
      Assert.Equal(1, apl.Entry<del_AbortNetThread>("AbortNetThread")(map));
      Assert.False(ts._thread.IsAlive);
      Assert.Equal(0, map->thread_obj);
   }

   [Fact]
   public void AnAbortDuringACallInterruptsTheRequestWithNoException() {
      Interpreter apl = new Interpreter();
      ThreadMap* map = NewThread(apl);
      tagNET_FROM_APL* call = (tagNET_FROM_APL*)Interpreter.Alloc(sizeof(tagNET_FROM_APL));
      call->map = map;
      ((tagNET_FROM_APL1*)call)->object_id = (int)Module1.SaveObject(new object[0]);
      ((tagNET_FROM_APL1*)call)->class_id = (int)Module1.SaveObject(new object[] { typeof(ThreadTests).GetMethod("Wait", BindingFlags.NonPublic | BindingFlags.Static) });
      // rexc_obj is set first so that the test can see the interrupted call clear it to 0.
      map->rexc_obj = 1;
      Task run = Task.Run(() => apl.Run(map, m => Module1._InvokeMethodMatch(apl.Block, call)));
      // Waits until Wait is running on the bridge thread, so that the abort arrives during the
      // call.
      entered.WaitOne();
      Assert.Equal(1, apl.Entry<del_AbortNetThread>("AbortNetThread")(map));
      Assert.True(run.Wait(5000));
      // The interrupted call sets SIGNAL_INTERRUPT and records neither an exception nor a return
      // type.
      Assert.Equal(Module1.SIGNAL_INTERRUPT, map->SIGNAL);
      Assert.Equal(0, map->rexc_obj);
      Assert.Equal(0, call->return_type);
   }

   [Fact]
   public void AClassCallRunsTheFunctionOnTheInterpretersThreadAndInTurnFromAnother() {
      Interpreter apl = new Interpreter();
      ToTelsalin t = Class(apl);
      // The int result 5 is converted to the double return type asked for, and the object
      // reference 7 reaches the interpreter as apl.This.
      Assert.Equal(5.0, t.Call("Add", null, 7, new object[] { 2, 3 }, typeof(double)));
      Assert.Equal(7, apl.This);
      // While the interpreter is busy, a call from another thread must wait. Once busy is cleared,
      // that call runs with apl.This at 3 for its 0 reference and with its property name passed
      // through.
      apl.Busy(true);
      Task<object> other = Task.Run(() => t.Call("Add", "P", 0, new object[] { 1, 1 }, typeof(int)));
      Assert.False(other.Wait(300));
      apl.Busy(false);
      Assert.Equal(2, other.Result);
      Assert.Equal(3, apl.This);
      Assert.Equal("P", apl.Property);
      // A void return type gives null.
      Assert.Null(t.Call("Add", null, 0, new object[] { 1, 1 }, typeof(void)));
   }

   [Fact]
   public void FieldsAreSetAndReadAndTheDomainsEndIsTold() {
      Interpreter apl = new Interpreter();
      ToTelsalin t = Class(apl);
      t.SetTriggeredField(4, "Name", "abc", typeof(string));
      Assert.Equal("abc", t.GetTriggeredField(4, "Name", typeof(string)));
      // Reading the field for an object reference that has nothing set raises TelsalinException
      // carrying ValueError.
      Assert.Equal(Interpreter.ValueError, Assert.Throws<TelsalinException>(() => t.GetTriggeredField(5, "Name", typeof(string))).Error);
      // _AssemblyName is set by reflection so that unload_domain reports the current domain's name
      // joined with it.
      typeof(ToTelsalin).GetField("_AssemblyName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(t, "Calc");
      t.unload_domain(null, null);
      Assert.Equal(new[] { AppDomain.CurrentDomain.FriendlyName + " Calc" }, apl.Unloaded);
   }

   [Fact]
   public void AFailingCallFromAnotherThreadThrowsAndGivesBackItsTurn() {
      Interpreter apl = new Interpreter();
      ToTelsalin t = Class(apl);
      apl.Define("Fail", (l, r) => throw new InvalidOperationException());
      Task<TelsalinException> fail = Task.Run(() => Assert.Throws<TelsalinException>(() => t.Call("Fail", null, 0, null, null)));
      // An exception in the interpreter function reaches the calling thread as TelsalinException
      // with DomainError. The next call from another thread still finishes, so the failed call
      // gave up its turn.
      Assert.Equal(Interpreter.DomainError, fail.Result.Error);
      Task<object> next = Task.Run(() => t.Call("Add", null, 0, new object[] { 1, 2 }, typeof(int)));
      Assert.True(next.Wait(2000));
      Assert.Equal(3, next.Result);
   }
}
