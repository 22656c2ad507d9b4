using System;
using System.Collections.Generic;
using System.Reflection;

using TelsalinNetUtils=TelsalinNet.Utils;

unsafe partial class Module1 {

	/// <summary>
	/// A new object of the type whose handle is given, else of the type named in the assembly
	/// list, by the constructor that Args fit best; a delegate type's by CreateDelegate. Gives its
	/// handle; on a .NET thread (map) the object or the error goes to the request, and null is
	/// given. Without a map a failure gives null.
	/// </summary>
	public static unsafe void* _Load(sTelsalinInterfaces* sdyalog, void* ass, sbyte* name, void* type, LOCALP* Args, ThreadMap* map) {
		try {
			object[] args;
			Type t = (type != null)?(Type)GetSavedObject(type):_IsType(ass, name);
			ConstructorInfo[] cs = t.GetConstructors();
			int k = Match(sdyalog, cs, Args, null, out args);
			object o = (k < 0)?CreateDelegate(sdyalog, t, args):cs[k].Invoke(args);
			if (map == null)
				return(SaveObject(o));
			SetRequestResult(map, o);
		}
		catch (Exception exc) {
			if (map != null)
				CallException(sdyalog, exc, map);
		}
		return(null);
	}

	/// <summary>
	/// The handle of the type's public constructors, for FindMethodMatch; *flags gets their
	/// syntax in IsMember's bits (1, 2 when one takes arguments, 4: it gives a value).
	/// </summary>
	public static unsafe void* _GetConstructors(void* type, int* flags) {
		ConstructorInfo[] cs = ((Type)GetSavedObject(type)).GetConstructors();
		*flags = 0;
		foreach (ConstructorInfo c in cs)
			*flags |= 5 | ((c.GetParameters().Length != 0)?2:0);
		return(SaveObject(cs));
	}

	/// <summary>
	/// Runs on the object the constructor of the base of its type (or of the type given) that
	/// args fit best, public or not. 0, or ReturnException's value.
	/// </summary>
	public static unsafe int _CallBaseConstructor(sTelsalinInterfaces* sdyalog, void* handle, void* type, Pocket** args) {
		try {
			object[] a;
			object o = GetSavedObject(handle);
			ConstructorInfo[] cs = GetSavedType(o, type).BaseType.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			cs[Match(sdyalog, cs, (LOCALP*)args, null, out a)].Invoke(o, a);
		}
		catch (Exception exc) {
			return(ReturnException(sdyalog, exc));
		}
		return(0);
	}

	/// <summary>
	/// Calls the overload of the list (IsMember's) that args fit best, on the object (none for a
	/// static call); with baseref, its "$BASE" forwarder. ByRef arguments get the by-reference
	/// results; the result goes to args, or to the request on a .NET thread (map). 0, or
	/// ReturnException's value.
	/// </summary>
	public static unsafe int _CallMethod(sTelsalinInterfaces* sdyalog, void* handle, void* methods, LOCALP* args, int baseref, ThreadMap* map) {
		try {
			int refs = 0;
			object[] a;
			MethodBase[] ms = (MethodBase[])GetSavedObject(methods);
			MethodBase m = ms[Match(sdyalog, ms, args, &refs, out a)];
			if (baseref != 0)
				m = m.DeclaringType.GetMethod("$BASE" + m.Name, Array.ConvertAll(m.GetParameters(), p => p.ParameterType));
			object result = m.Invoke(GetSavedObject(handle), a);
			if (refs != 0)
				FillByRefs((Telsalin.ByRef[])DeleteSavedObject((void*)refs), a);
			SetResult(sdyalog, result, args, map);
		}
		catch (Exception exc) {
			return(CallException(sdyalog, exc, map));
		}
		return(0);
	}

	/// <summary>
	/// The value of the property (IsMember's list; an indexed one's overloads), args holding its
	/// indexes, if any; the value goes to args, or to the request (map).
	/// </summary>
	public static unsafe int _GetProperty(sTelsalinInterfaces* sdyalog, void* handle, void* method, LOCALP* args, ThreadMap* map) {
		try {
			object[] a;
			MethodBase[] gets = Accessors((PropertyInfo[])GetSavedObject(method), 0);
			SetResult(sdyalog, gets[Match(sdyalog, gets, args, null, out a)].Invoke(GetSavedObject(handle), a), args, map);
		}
		catch (Exception exc) {
			return(CallException(sdyalog, exc, map));
		}
		return(0);
	}

	/// <summary>
	/// Sets the property: args holds the value, or, when indexable, the indexes followed by the
	/// value (the set accessor's arguments).
	/// </summary>
	public static unsafe int _SetProperty(sTelsalinInterfaces* sdyalog, void* handle, void* method, LOCALP* args, ThreadMap* map, int indexable) {
		try {
			object o = GetSavedObject(handle);
			PropertyInfo[] ps = (PropertyInfo[])GetSavedObject(method);
			if (indexable != 0) {
				object[] a;
				MethodBase[] sets = Accessors(ps, 1);
				sets[Match(sdyalog, sets, args, null, out a)].Invoke(o, a);
			}
			else
				ps[0].SetValue(o, PockToType(sdyalog, args->lp, -1, ps[0].PropertyType), null);
		}
		catch (Exception exc) {
			return(CallException(sdyalog, exc, map));
		}
		return(0);
	}

	public static unsafe int _GetField(sTelsalinInterfaces* sdyalog, void* handle, void* method, LOCALP* args, ThreadMap* map) {
		try {
			FieldInfo[] fs = (FieldInfo[])GetSavedObject(method);
			SetResult(sdyalog, fs[0].GetValue(GetSavedObject(handle)), args, map);
		}
		catch (Exception exc) {
			return(CallException(sdyalog, exc, map));
		}
		return(0);
	}

	/// <summary>
	/// The index of the overload whose parameters the arguments fit with the best ScoreArguments,
	/// -1 when none fits (with verbose, that throws). No pocket is no argument; the items of a
	/// vector are the arguments, and a simple vector may also go whole to a single parameter
	/// that takes text or an array; anything else is one argument. With byrefs, *byrefs gets the
	/// handle of the ByRef objects passed (ByRef[], one per parameter of the overload), 0 when
	/// there are none.
	/// </summary>
	public static unsafe int FindMatch(sTelsalinInterfaces* sdyalog, MethodBase[] info, LOCALP* Args, int verbose, int* byrefs) {
		int i, k, score, best = -1, high = -1;
		Pocket* p = (Args != null)?Args->lp:null;
		int cell = (p != null)?p->_o_i_nsr__cell:0;
		int rank = (cell >> 4) & 15;
		bool vector = ((cell & 15) == 7 || (cell & 15) == 15) && rank <= 1;
		bool nested = vector && (cell & 3840) == 1536;
		uint count = (p == null)?0:vector?Bound(p):1;
		for (i = 0; i < info.Length; i++) {
			ParameterInfo[] ps = info[i].GetParameters();
			Type whole = (ps.Length == 1 && vector && !nested)?ps[0].ParameterType:null;
			if (ps.Length != count && !(whole != null && (whole.IsArray || whole.Equals(typeof(string)))))
				continue;
			// A score of 0 means an argument does not convert; only no parameters fit with it.
			score = (ps.Length != 0)?ScoreArguments(sdyalog, p, ps):0;
			if ((score != 0 || ps.Length == 0) && score > high) {
				high = score;
				best = i;
			}
		}
		if (best < 0) {
			if (verbose != 0)
				throw(new MissingMethodException(info[0].DeclaringType.FullName, info[0].Name));
			return(-1);
		}
		if (byrefs != null) {
			Telsalin.ByRef[] found = new Telsalin.ByRef[info[best].GetParameters().Length];
			bool any = false;
			for (k = 0; k < found.Length; k++) {
				Pocket* a = nested?(Pocket*)p[3 + rank + k]:p;
				if (unchecked((short)(a->_o_i_nsr__cell)) == 22741)
					any |= (found[k] = Telsalin.ByRef.Convert(NSRtoObject(sdyalog, a))) != null;
			}
			*byrefs = any?(int)SaveObject(found):0;
		}
		return(best);
	}

	/// <summary>
	/// The index of the overload that the arguments fit (FindMatch; none fitting is its error),
	/// and in args their values for it. A delegate type's constructors fit none of the
	/// interpreter's arguments for one, two numbers and a name that CreateDelegate reads: they
	/// are taken as they are, and the index is -1.
	/// </summary>
	static unsafe int Match(sTelsalinInterfaces* sdyalog, MethodBase[] info, LOCALP* Args, int* byrefs, out object[] args) {
		Pocket* p = (Args != null)?Args->lp:null;
		int k = FindMatch(sdyalog, info, Args, 0, byrefs);
		if (k < 0 && TelsalinNetUtils.IsConstructor(info[0]) && IsDelegate(info[0].DeclaringType) != 0) {
			args = (object[])PockToObject(sdyalog, p);
			return(-1);
		}
		if (k < 0)
			k = FindMatch(sdyalog, info, Args, 1, byrefs);
		args = ConvertArguments(sdyalog, p, info[k].GetParameters());
		return(k);
	}

	/// <summary>
	/// The get (with set, the set) accessors of the properties, the overloads of an indexed one.
	/// </summary>
	static MethodBase[] Accessors(PropertyInfo[] ps, int set) {
		List<MethodBase> l = new List<MethodBase>();
		foreach (PropertyInfo p in ps) {
			MethodInfo m = (set != 0)?p.GetSetMethod():p.GetGetMethod();
			if (m != null)
				l.Add(m);
		}
		return(l.ToArray());
	}

	static unsafe void SetResult(sTelsalinInterfaces* sdyalog, object result, LOCALP* lp, ThreadMap* map) {
		if (map != null)
			SetRequestResult(map, result);
		else
			lp->lp = ObjectToPock(sdyalog, result);
	}

	/// <summary>
	/// A call's error as _SetField hands it over: on a .NET thread into its request (an abort
	/// aborts the thread) giving 0, else as ReturnException's value.
	/// </summary>
	static unsafe int CallException(sTelsalinInterfaces* sdyalog, Exception exc, ThreadMap* map) {
		exc = GetInnerException(exc);
		if (map != null)
			if (TelsalinNetUtils.IsThreadAbortException(exc))
				SyncAbortThread(map);
			else
				SetRequestException(map, exc);
		else
			return(ReturnException(sdyalog, exc));
		return(0);
	}

	/// <summary>
	/// The request block names the member list (members: IsMember's, or GetConstructors'), the
	/// arguments' pocket (args) and the object (instance). Fills in the arguments' values
	/// (object_id), the candidates (class_id: that list itself), the chosen one (index) and the
	/// ByRef objects passed (byref_object_id). An error goes to the block as InvokeMethodMatch's do.
	/// </summary>
	public static unsafe int _FindMethodMatch(sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl) {
		return(FindRequest(sdyalog, from_apl, 0));
	}

	/// <summary>
	/// As FindMethodMatch for a property (members: IsMember's PropertyInfo[]); the candidates are
	/// its get accessors, or its set accessors when set is nonzero (args then ends with the
	/// value), saved for the request (InvokePropMatch frees them).
	/// </summary>
	public static unsafe int _FindPropMatch(sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl) {
		return(FindRequest(sdyalog, from_apl, 1));
	}

	static unsafe int FindRequest(sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl, int prop) {
		tagNET_FROM_APL1* b = (tagNET_FROM_APL1*)from_apl;
		try {
			object[] args;
			LOCALP l;
			l.lp = (Pocket*)(uint)b->args;
			object list = GetSavedObject((void*)b->members);
			b->class_id = (prop != 0)?(int)SaveObject(Accessors((PropertyInfo[])list, b->set)):b->members;
			int k = Match(sdyalog, (MethodBase[])GetSavedObject((void*)b->class_id), &l, &b->byref_object_id, out args);
			b->object_id = (int)SaveObject(args);
			((tagNET_FROM_APL2*)from_apl)->index = Math.Max(k, 0);
		}
		catch (Exception e) {
			ReportInvokeException(e, from_apl);
		}
		return(0);
	}

	/// <summary>
	/// The object (else the data in args) as a value of the type whose handle is given, or, with
	/// none, of the System type that code names as a TypeCode; the value's handle, null when it
	/// does not convert.
	/// </summary>
	public static unsafe void* _Cast(sTelsalinInterfaces* sdyalog, int code, void* type, void* handle, LOCALP* args) {
		try {
			Type t = (type != null)?(Type)GetSavedObject(type):Type.GetType("System." + (TypeCode)code);
			object o = GetSavedObject(handle);
			return(SaveObject((o != null)?Coerce(o, t):PockToType(sdyalog, args->lp, -1, t)));
		}
		catch (Exception) {
		}
		return(null);
	}

	/// <summary>
	/// lp gets the object's text (with no object, the type's). 0, or ReturnException's value.
	/// </summary>
	public static unsafe int __ToString(sTelsalinInterfaces* sdyalog, void* handle, void* type, LOCALP* lp) {
		try {
			object o = GetSavedObject(handle);
			lp->lp = ObjectToPock(sdyalog, ((o != null)?o:GetSavedType(null, type)).ToString());
		}
		catch (Exception e) {
			return(ReturnException(sdyalog, e));
		}
		return(0);
	}

	/// <summary>
	/// The handle of the type's default property (its DefaultMemberAttribute's), a PropertyInfo[]
	/// as IsMember gives it, and its syntax in *fnsyn; null when there is none.
	/// </summary>
	public static unsafe void* _FindNetDefaultProp(sTelsalinInterfaces* sdyalog, Type t, uint* fnsyn) {
		string dp = TelsalinNetUtils.FindDefaultProperty(t);
		MemberInfo[] mi = (dp == null)?new MemberInfo[0]:t.GetMember(dp, MemberTypes.Property, BindingFlags.Public | BindingFlags.Instance);
		PropertyInfo[] pi = new PropertyInfo[mi.Length];
		mi.CopyTo(pi, 0);
		*fnsyn = 0;
		foreach (PropertyInfo p in pi)
			*fnsyn |= ((p.GetIndexParameters().Length != 0)?2u:0u) | (p.CanRead?4u:0u);
		return((pi.Length != 0)?SaveObject(pi):null);
	}

	/// <summary>
	/// A .NET exception handed to the interpreter as a call's error: the handle of the exception
	/// (the one the target threw, out of its invocation wrapper), never 0, for the interpreter's
	/// error 90, which the request block and ThreadMap give an exception too.
	/// </summary>
	public static unsafe int ReturnException(sTelsalinInterfaces* sdyalog, Exception e) {
		return((int)SaveObject(GetInnerException(e)));
	}
}
