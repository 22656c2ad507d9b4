using System;
using System.Collections;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;

unsafe partial class Module1 {

	public static unsafe int AddEventHandler(sTelsalinInterfaces* sdyalog, Type t, object o, int idx, Hashtable d, int inst, int cls, string name, string fn) {
		EventInfo ei = t.GetEvent(name);
		if (ei == null)
			return(0);
		// The event map keeps one handler an event, under the event's name: a new one replaces it,
		// and an empty function name only takes it off.
		if (d.ContainsKey(name)) {
			ei.RemoveEventHandler(o, (Delegate)d[name]);
			d.Remove(name);
		}
		if (fn != null && fn.Length != 0) {
			Delegate h = CreateNamedDelegate(sdyalog, inst, cls, ei.EventHandlerType, fn);
			ei.AddEventHandler(o, h);
			d[name] = h;
		}
		return(1);
	}

	/// <summary>
	/// The method that raises the event name of o: its raise method, run on o; or, for an event
	/// kept in a field of its own name (as C# keeps one), the Invoke of the delegate in that field,
	/// which is then the target (null when the event has no handler).
	/// </summary>
	static MethodInfo EventRaiser(object o, string name, ref object target) {
		EventInfo ei = o.GetType().GetEvent(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
		MethodInfo m = ei.GetRaiseMethod(true);
		if (m == null) {
			target = o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(o);
			m = ei.EventHandlerType.GetMethod("Invoke");
		}
		return(m);
	}

	public static unsafe int _RaiseEvent(sTelsalinInterfaces* sdyalog, void* handle, sbyte* name, LOCALP* args) {
		try {
			object o = GetSavedObject(handle);
			MethodInfo m = EventRaiser(o, new string(name), ref o);
			// The arguments are the pocket's items, one a parameter, as a method call takes them.
			if (o != null)
				m.Invoke(o, ConvertArguments(sdyalog, args->lp, m.GetParameters()));
		}
		catch (Exception e) {
			return(ReturnException(sdyalog, e));
		}
		return(0);
	}

	public static unsafe int _GetEventArgs(sTelsalinInterfaces* sdyalog, void* handle, sbyte* name, LOCALP* args, void** iargs, void** imethod) {
		try {
			// CallEvent runs the method on the object of handle, so this is for an event with a
			// raise method.
			object o = GetSavedObject(handle);
			MethodInfo m = EventRaiser(o, new string(name), ref o);
			*iargs = SaveObject(ConvertArguments(sdyalog, args->lp, m.GetParameters()));
			*imethod = SaveObject(m);
		}
		catch (Exception e) {
			return(ReturnException(sdyalog, e));
		}
		return(0);
	}

	/// <summary>
	/// A delegate of type t that runs the interpreter function name (RunFunction). With no name, i
	/// is a function pocket: type cell 3, word 3 the address of a character vector, the function's
	/// name. Otherwise i and j are the instance and class that the interpreter gives with the name
	/// (as SetEventHandler's inst and cls); the CallFunction service takes the name alone.
	/// </summary>
	public static unsafe Delegate CreateNamedDelegate(sTelsalinInterfaces* sdyalog, int i, int j, Type t, string name) {
		if (name == null)
			name = PockToString((Pocket*)(uint)((Pocket*)(uint)i)[3]);
		MethodInfo invoke = t.GetMethod("Invoke");
		ParameterExpression[] ps = Array.ConvertAll(invoke.GetParameters(), p => Expression.Parameter(p.ParameterType, p.Name));
		Expression call = Expression.Call(typeof(Module1).GetMethod("RunFunction"), Expression.Constant((int)sdyalog), Expression.Constant(name),
			Expression.NewArrayInit(typeof(object), Array.ConvertAll(ps, p => (Expression)Expression.Convert(p, typeof(object)))), Expression.Constant(invoke.ReturnType));
		return(Expression.Lambda(t, (invoke.ReturnType == typeof(void)) ? call : Expression.Convert(call, invoke.ReturnType), ps).Compile());
	}

	/// <summary>
	/// The body of a delegate made from an interpreter function: the delegate's arguments are the
	/// function's right argument (none: it is called niladically; one: that value; several: a
	/// nested vector of them), and its result comes back as type t. An interpreter error is
	/// thrown as a TelsalinException with its number.
	/// </summary>
	public static unsafe object RunFunction(int sdyalog, string name, object[] args, Type t) {
		sTelsalinInterfaces* s = (sTelsalinInterfaces*)(uint)sdyalog;
		Pocket* right = (args.Length == 0) ? null : ObjectToPock(s, (args.Length == 1) ? args[0] : args);
		LOCALP r;
		r.lp = null;
		IntPtr n = Marshal.StringToHGlobalAnsi(name);
		int err;
		try {
			err = ((CallFunctionFn)Marshal.GetDelegateForFunctionPointer((IntPtr)s->telsalin->CallFunction, typeof(CallFunctionFn)))((sbyte*)n, null, right, &r);
		}
		finally {
			Marshal.FreeHGlobal(n);
		}
		if (err != 0)
			throw(new TelsalinNet.TelsalinException(err, "interpreter error " + err + " in " + name, null, name));
		return((t == typeof(void) || r.lp == null) ? null : PockToType(s, r.lp, -1, t));
	}

	public static int IsDelegate(Type t) {
		return(t.IsSubclassOf(typeof(MulticastDelegate))?1:0);
	}

	/// <summary>
	/// Shows the exception and each inner one (type and message, and the stack when debug is set)
	/// in the session, through the Output service.
	/// </summary>
	public static unsafe void _DisplayException(sTelsalinInterfaces* sdyalog, Exception e, int debug) {
		string s = "";
		for (; e != null; e = e.InnerException) {
			s += e.GetType().FullName + ": " + e.Message + "\n";
			if (debug != 0 && e.StackTrace != null)
				s += e.StackTrace + "\n";
		}
		fixed (char* c = s)
			((OutputFn)Marshal.GetDelegateForFunctionPointer((IntPtr)sdyalog->telsalin->Output, typeof(OutputFn)))((ushort*)c, s.Length);
	}
}
