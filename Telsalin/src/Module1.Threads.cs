using System;
using System.Runtime.InteropServices;

unsafe partial class Module1 {

	/// <summary>
	/// The signal that tells the interpreter thread waiting on a request that the .NET thread
	/// running it was aborted: an interrupt, with no result and no exception.
	/// </summary>
	public const int SIGNAL_INTERRUPT = 1003;

	/// <summary>
	/// The .NET thread of the map enters the interpreter's thread loop, which runs the
	/// interpreter's work on it until the thread is aborted.
	/// </summary>
	public static unsafe int RunThreadLoop(sTelsalinInterfaces* sdyalog, ThreadMap* map, void* a, void* b) {
		return(((ThreadLoopFn)Marshal.GetDelegateForFunctionPointer((IntPtr)sdyalog->sync->ThreadLoop, typeof(ThreadLoopFn)))(map, a, b));
	}

	/// <summary>
	/// A thread abort during a request on the map's thread: the request ends with no result and
	/// no exception, and the interpreter thread waiting on it is interrupted.
	/// </summary>
	public static unsafe void SyncAbortThread(ThreadMap* map) {
		map->rslt_obj = 0;
		map->rexc_obj = 0;
		map->SIGNAL = SIGNAL_INTERRUPT;
	}

	/// <summary>
	/// Takes the interpreter's turn for a call from .NET: at once on the interpreter's own thread
	/// (false), else by waiting on the critical section's semaphore (true, to give it back).
	/// </summary>
	static unsafe bool TakeTurn(sTelsalinInterfaces* sdyalog) {
		if (sdyalog->semap->OwningThread == GetCurrentThreadId())
			return(false);
		WaitForSingleObject(sdyalog->semap->LockSemaphore, 0xFFFFFFFF);
		return(true);
	}

	static unsafe void GiveTurn(sTelsalinInterfaces* sdyalog, bool taken) {
		if (taken)
			ReleaseSemaphore(sdyalog->semap->LockSemaphore, 1, null);
	}

	/// <summary>
	/// The interpreter's error as the exception of a call from .NET.
	/// </summary>
	static Exception InterpreterError(int err, string name) {
		return(new TelsalinNet.TelsalinException(err, "interpreter error " + err + " in " + name, null, name));
	}

	/// <summary>
	/// Runs the named interpreter function of the instance target (or the class) with args (null
	/// for none, else one pocket of them) and gives its result as RsltType (null for none).
	/// </summary>
	public static unsafe object SyncCall(sTelsalinInterfaces* sdyalog, int target, int idx_class, int thunks, string Name, string PropName, object args, Type RsltType) {
		IntPtr n = Marshal.StringToHGlobalAnsi(Name);
		IntPtr p = Marshal.StringToHGlobalAnsi(PropName);
		bool turn = TakeTurn(sdyalog);
		try {
			LOCALP r;
			r.lp = null;
			Pocket* a = (args != null)?ObjectToPock(sdyalog, args):null;
			int err = ((CallMemberFn)Marshal.GetDelegateForFunctionPointer((IntPtr)sdyalog->objects->CallMember, typeof(CallMemberFn)))(thunks, target, idx_class, (sbyte*)n, (sbyte*)p, a, &r);
			if (err != 0)
				throw(InterpreterError(err, Name));
			if (RsltType == null || RsltType == typeof(void) || r.lp == null)
				return(null);
			return(PockToType(sdyalog, r.lp, -1, RsltType));
		}
		finally {
			GiveTurn(sdyalog, turn);
			Marshal.FreeHGlobal(n);
			Marshal.FreeHGlobal(p);
		}
	}

	/// <summary>
	/// Reads the named field of the instance idx (or the class) as FieldType, or sets it to Value
	/// when Value is not null.
	/// </summary>
	public static unsafe object SyncAccessField(sTelsalinInterfaces* sdyalog, int idx, int idx_class, int thunks, string FieldName, object Value, Type FieldType) {
		IntPtr n = Marshal.StringToHGlobalAnsi(FieldName);
		bool turn = TakeTurn(sdyalog);
		try {
			LOCALP r;
			r.lp = null;
			Pocket* v = (Value != null)?ObjectToPock(sdyalog, Value):null;
			int err = ((AccessFieldFn)Marshal.GetDelegateForFunctionPointer((IntPtr)sdyalog->objects->AccessField, typeof(AccessFieldFn)))(thunks, idx, idx_class, (sbyte*)n, v, &r);
			if (err != 0)
				throw(InterpreterError(err, FieldName));
			return((v == null && r.lp != null)?PockToType(sdyalog, r.lp, -1, FieldType):null);
		}
		finally {
			GiveTurn(sdyalog, turn);
			Marshal.FreeHGlobal(n);
		}
	}

	public static unsafe void SyncUnloadDomain(sTelsalinInterfaces* sdyalog, int thunks, sbyte* domain, sbyte* asmp) {
		bool turn = TakeTurn(sdyalog);
		try {
			((UnloadDomainFn)Marshal.GetDelegateForFunctionPointer((IntPtr)sdyalog->telsalin->UnloadDomain, typeof(UnloadDomainFn)))(thunks, domain, asmp);
		}
		finally {
			GiveTurn(sdyalog, turn);
		}
	}
}
