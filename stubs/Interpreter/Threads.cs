// Part of the interpreter stand-in: its threads and the calls that .NET makes into it. The
// thread loop that a .NET thread made by CreateNetThread enters (ITelsalinSync.ThreadLoop) and
// the requests it runs there; the critical section that calls from other threads wait on; the
// members of exported classes (CallMember, AccessField) and the domains that go (UnloadDomain).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Stubs {
   public unsafe partial class Interpreter {
      [DllImport("libtelsalin_win32.so")]
      static extern void* CreateSemaphoreA(void* sa, int initial, int max, sbyte* name);
      [DllImport("libtelsalin_win32.so")]
      static extern int ReleaseSemaphore(void* h, int count, int* previous);
      [DllImport("libtelsalin_win32.so")]
      static extern uint WaitForSingleObject(void* h, uint ms);
      [DllImport("libtelsalin_win32.so")]
      static extern uint GetCurrentThreadId();

      /// <summary>
      /// Work of the interpreter that a .NET thread runs for it, given the thread's map.
      /// </summary>
      public delegate void Request(ThreadMap* map);

      readonly Dictionary<IntPtr, Request> requests = new Dictionary<IntPtr, Request>();

      /// <summary>
      /// The fields of each instance (and of each class, by its index) of exported classes.
      /// </summary>
      public readonly Dictionary<int, Dictionary<string, IntPtr>> Fields = new Dictionary<int, Dictionary<string, IntPtr>>();

      /// <summary>
      /// While a member of an exported class runs: its instance (or class) and its property (null
      /// for a method).
      /// </summary>
      public int This;
      public string Property;

      /// <summary>
      /// The domains that went, as "domain assembly".
      /// </summary>
      public readonly List<string> Unloaded = new List<string>();

      /// <summary>
      /// The thread that makes the interpreter is its own; other threads wait their turn.
      /// </summary>
      void Threads() {
         Block->sync->ThreadLoop = Service(new ThreadLoopFn(ThreadLoop));
         Block->objects->CallMember = Service(new CallMemberFn(CallMember));
         Block->objects->AccessField = Service(new AccessFieldFn(AccessField));
         Block->telsalin->UnloadDomain = Service(new UnloadDomainFn(UnloadDomain));
         Block->semap->OwningThread = GetCurrentThreadId();
         Block->semap->LockSemaphore = CreateSemaphoreA(null, 1, 1, null);
      }

      /// <summary>
      /// The interpreter is busy (true: other threads' calls wait) or free again.
      /// </summary>
      public void Busy(bool busy) {
         if (busy)
            WaitForSingleObject(Block->semap->LockSemaphore, 0xFFFFFFFF);
         else
            ReleaseSemaphore(Block->semap->LockSemaphore, 1, null);
      }

      /// <summary>
      /// A new record of a .NET thread, for CreateNetThread, with the semaphore its loop waits on.
      /// </summary>
      public static ThreadMap* NewThreadMap() {
         ThreadMap* m = (ThreadMap*)Alloc(sizeof(ThreadMap));
         m->hSem = CreateSemaphoreA(null, 0, 1, null);
         return m;
      }

      /// <summary>
      /// Runs the request on the map's thread and waits until it has ended.
      /// </summary>
      public void Run(ThreadMap* map, Request r) {
         ManualResetEvent done = new ManualResetEvent(false);
         lock (requests)
            requests[(IntPtr)map] = m => { try { r(m); } finally { done.Set(); } };
         ReleaseSemaphore(map->hSem, 1, null);
         done.WaitOne();
      }

      int ThreadLoop(ThreadMap* map, void* a, void* b) {
         for (;;) {
            WaitForSingleObject(map->hSem, 0xFFFFFFFF);
            Request r;
            lock (requests)
               if (requests.TryGetValue((IntPtr)map, out r))
                  requests.Remove((IntPtr)map);
            if (r != null)
               r(map);
         }
      }

      /// <summary>
      /// Runs the registered function of that name with args as its right argument.
      /// </summary>
      int CallMember(int thunks, int target, int idx_class, sbyte* name, sbyte* prop, Pocket* args, LOCALP* result) {
         This = target;
         Property = (prop == null) ? null : new string(prop);
         return CallFunction(name, null, args, result);
      }

      int AccessField(int thunks, int idx, int idx_class, sbyte* name, Pocket* value, LOCALP* result) {
         Dictionary<string, IntPtr> fs;
         IntPtr v;
         lock (Fields) {
            if (!Fields.TryGetValue(idx == 0 ? idx_class : idx, out fs))
               Fields[idx == 0 ? idx_class : idx] = fs = new Dictionary<string, IntPtr>();
            if (value != null)
               fs[new string(name)] = (IntPtr)value;
            else if (fs.TryGetValue(new string(name), out v))
               result->lp = (Pocket*)v;
            else
               return ValueError;
         }
         return 0;
      }

      void UnloadDomain(int thunks, sbyte* domain, sbyte* assembly) {
         lock (Unloaded)
            Unloaded.Add(new string(domain) + " " + new string(assembly));
      }
   }
}
