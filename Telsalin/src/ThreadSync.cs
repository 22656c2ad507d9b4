/*
 * Runs a native thread loop on its own background .NET thread and publishes that thread's delegate
 * thunks, delegate handle and OS thread id through the shared ThreadMap; Abort stops the thread
 * and releases what StartSync set up.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

public unsafe class ThreadSync {
   internal sTelsalinInterfaces *_sdyalog;
   internal ThreadMap *_map;
   internal Thread _thread;
   internal ToTelsalinDelegates _delegates;

   /// <summary>
   /// Starts the map's .NET thread, which runs StartSync; a background thread, so it does not
   /// keep the process alive.
   /// </summary>
   internal unsafe ThreadSync(sTelsalinInterfaces *sdyalog, ThreadMap *map) {
      _sdyalog = sdyalog;
      _map = map;
      _thread = new Thread(new ThreadStart(StartSync));
      _thread.IsBackground = true;
      _thread.Start();
   }
   
   /// <summary>
   /// The GCHandle keeps the delegates object reachable while native code holds only its pointer in
   /// hDelegates. A thread abort ending the loop is absorbed; any other exception is rethrown.
   /// </summary>
   internal unsafe void StartSync() {
      try {
	 _delegates = new ToTelsalinDelegates(_sdyalog);
	 _map->del_thunks = _delegates.thunks; 
	 GCHandle gch = GCHandle.Alloc(_delegates);
	 IntPtr pr = (IntPtr)gch;	    
	 _map->hDelegates = (void *)pr;
	 _map->threadId = (uint)Module1.GetCurrentThreadId();
	 Module1.RunThreadLoop(_sdyalog,_map,null,null);
      } catch(Exception e) {
	 if(!TelsalinNet.Utils.IsThreadAbortException(e))
	    throw e;
      }
   }

   /// <summary>
   /// After the abort, the semaphore is released once so a wait on hSem can return, and the
   /// delegates and their saved handle are freed. Returns 1 if the thread ends within 2 seconds, or
   /// within 2 more after a posted message; returns 0 if it still runs.
   /// </summary>
   internal unsafe int Abort() {
      int aborted = 1;
      _thread.Abort();
      Module1.ReleaseSemaphore(_map->hSem,1,null);
      _delegates.Free();
      Module1.DeleteSavedObject(_map->hDelegates);  /* delete handle to delegate structure  */
      if(!_thread.Join(2000)) {
	 Module1.PostThreadMessageA(_map->threadId,0,0,0); /* summon it */
	 if(!_thread.Join(2000)) {
	    aborted = 0;
	 }
      }
      return aborted;
   }
}
