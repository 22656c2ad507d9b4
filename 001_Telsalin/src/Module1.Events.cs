using System;
using System.Collections;

unsafe partial class Module1 {

	public static unsafe int AddEventHandler(sTelsalinInterfaces* sdyalog, Type t, object o, int idx, Hashtable d, int inst, int cls, string name, string fn) {
		throw new NotImplementedException();
	}

	public static unsafe int _RaiseEvent(sTelsalinInterfaces* sdyalog, void* handle, sbyte* name, LOCALP* args) {
		throw new NotImplementedException();
	}

	public static unsafe int _GetEventArgs(sTelsalinInterfaces* sdyalog, void* handle, sbyte* name, LOCALP* args, void** iargs, void** imethod) {
		throw new NotImplementedException();
	}

	public static unsafe Delegate CreateNamedDelegate(sTelsalinInterfaces* sdyalog, int i, int j, Type t, string name) {
		throw new NotImplementedException();
	}

	public static int IsDelegate(Type t) {
		throw new NotImplementedException();
	}

	public static unsafe void _DisplayException(sTelsalinInterfaces* sdyalog, Exception e, int debug) {
		throw new NotImplementedException();
	}
}
