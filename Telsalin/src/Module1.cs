/*
 * Converts values between the interpreter's native data blocks, called pockets, and .NET objects,
 * and runs .NET members on the interpreter's behalf. .NET objects cross the boundary as GCHandle
 * values cast to pointers. SaveObject issues these handles, GetSavedObject reads them back, and
 * DeleteSavedObject or _Destroy frees them, after which a handle must not be read again. A call is
 * matched by scoring each overload's parameters with CallCanCoerce and ScoreArguments, its
 * arguments are converted through ConvertArguments and the typed converters and fill loops, and it
 * is run by _InvokeMethodMatch or _InvokePropMatch, which write the result or exception handle
 * back into the request block. Pocket headers are decoded from bit fields (kind in bits 0 to 3,
 * rank in bits 4 to 7, element type in bits 8 to 11), with shape words from slot 3 and data after
 * them; the remaining helpers wrap reflection lookups, emitted types, enumerators, thread maps,
 * Unicode files and configuration files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Windows.Forms;
using System.Xml;
using System.Text;

using TelsalinNetUtils=TelsalinNet.Utils;

unsafe partial class Module1 {

	/// <summary>
	/// The imports below bind C runtime and Win32 entry points; the C runtime ones use the Cdecl
	/// calling convention. SuppressUnmanagedCodeSecurity skips the security stack walk on each
	/// call, which matters on hot paths such as strlen inside AVToString.
	/// </summary>
	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity()]
	public static extern uint strlen(sbyte* p0);
	[DllImport("kernel32.dll")]
	[SuppressUnmanagedCodeSecurity()]
	public static extern void* GetProcessHeap();
	[DllImport("kernel32.dll")]
	[SuppressUnmanagedCodeSecurity()]
	public static extern void* HeapAlloc(void* p0, uint p1, uint p2);
	[DllImport("kernel32.dll")]
	[SuppressUnmanagedCodeSecurity()]
	public static extern int HeapFree(void* p0, uint p1, void* p2);
	[DllImport("kernel32.dll")]
	[SuppressUnmanagedCodeSecurity()]
	public static extern int _DllMainCRTStartup(void* p0, uint p1, void* p2);
	[DllImport("kernel32.dll")]
	[SuppressUnmanagedCodeSecurity()]
	public static extern void Sleep(uint p0);
	[DllImport("kernel32.dll")]
	[SuppressUnmanagedCodeSecurity()]
	public static extern int InterlockedExchange(int* p0, int p1);
	[DllImport("kernel32.dll")]
	[SuppressUnmanagedCodeSecurity()]
	public static extern uint GetCurrentThreadId();
	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity()]
	public static extern int isalpha(int p0);
	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity()]
	public static extern int isdigit(int p0);
	[DllImport("kernel32.dll")]
	[SuppressUnmanagedCodeSecurity()]
	public static extern int CloseHandle(void* p0);
	/// <summary>
	/// The functions with an A suffix take single-byte strings, which is why file names and library
	/// names are passed as sbyte pointers throughout these imports.
	/// </summary>
	[DllImport("kernel32.dll")]
	[SuppressUnmanagedCodeSecurity()]
	public static extern HINSTANCE__* LoadLibraryA(sbyte* p0);
	[DllImport("kernel32.dll")]
	[SuppressUnmanagedCodeSecurity()]
	public static extern void* CreateFileA(sbyte* p0, uint p1, uint p2, _SECURITY_ATTRIBUTES* p3, uint p4, uint p5, void* p6);
	[DllImport("kernel32.dll")]
	[SuppressUnmanagedCodeSecurity()]
	public static extern int CopyFileA(sbyte* p0, sbyte* p1, int p2);
	[DllImport("kernel32.dll")]
	[SuppressUnmanagedCodeSecurity()]
	public static extern int DeleteFileA(sbyte* p0);
	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity()]
	public static extern void _searchenv(sbyte* p0, sbyte* p1, sbyte* p2);
	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity()]
	public static extern int strcmp(sbyte* p0, sbyte* p1);
	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity()]
	public static extern sbyte* strchr(sbyte* p0, int p1);
	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity()]
	public static extern sbyte* strcat(sbyte* p0, sbyte* p1);
	[DllImport("kernel32.dll")]
	[SuppressUnmanagedCodeSecurity()]
	public static extern int FreeLibrary(HINSTANCE__* p0);
	[DllImport("kernel32.dll")]
	[SuppressUnmanagedCodeSecurity()]
	public static extern int ReleaseSemaphore(void* p0, int p1, int* p2);
	[DllImport("kernel32.dll")]
	[SuppressUnmanagedCodeSecurity()]
	public static extern uint WaitForSingleObject(void* p0, uint p1);
	[DllImport("user32.dll")]
	[SuppressUnmanagedCodeSecurity()]
	public static extern int PostThreadMessageA(uint p0, uint p1, uint p2, int p3);
	/// <summary>
	/// Registry keys are typed pointers here; RegOpenKeyExA writes the opened key through the
	/// double pointer in its last argument, and RegCloseKey releases it.
	/// </summary>
	[DllImport("advapi32.dll")]
	[SuppressUnmanagedCodeSecurity()]
	public static extern int RegCloseKey(HKEY__* p0);
	[DllImport("advapi32.dll")]
	[SuppressUnmanagedCodeSecurity()]
	public static extern int RegQueryValueExA(HKEY__* p0, sbyte* p1, uint* p2, uint* p3, byte* p4, uint* p5);
	[DllImport("advapi32.dll")]
	[SuppressUnmanagedCodeSecurity()]
	public static extern int RegOpenKeyExA(HKEY__* p0, sbyte* p1, uint p2, uint p3, HKEY__** p4);

	// END OF IMPORTS //

	public static Exception GetInnerException(Exception e) {
		// Only a reflection invocation wrapper is unwrapped, and only one level, so the caller
		// sees the exception thrown by the target.
		if (e.InnerException != null && TelsalinNetUtils.IsTargetInvocationException(e))
			e = e.InnerException;
		return e;
	}

	/// <summary>
	/// Serves as the single catch handler of both invoke entry points, so the outcome of a failed
	/// call is written into the same from_apl block that carried the request.
	/// </summary>
	public static unsafe void ReportInvokeException(Exception e, tagNET_FROM_APL* from_apl) {
		Exception ex = GetInnerException(e);
		// A thread abort is turned into a synchronous abort of the mapped thread and no exception
		// object is returned; any other error is saved and flagged with return type 90.
		if (TelsalinNetUtils.IsThreadAbortException(ex)) {
			SyncAbortThread(from_apl->map);
		} else {
			// The exception handle goes into object_id, the field that holds the result handle on
			// success. return_type is written only on this branch, so a successful call leaves it
			// as it was on entry.
			from_apl->object_id = (int)SaveObject(ex);
			from_apl->return_type = 90;
		}
	}
	/// <summary>
	/// Follows a chain of pockets through slot 3 and tests the header of the pocket it stops on.
	/// Bound and CallCanCoerce treat a non-null result as one function item, which counts as a
	/// single element or makes a delegate parameter a candidate.
	/// </summary>
	public static unsafe Pocket* _IsFunction(Pocket* p) {
		// Handle values below 512 are never dereferenced; the loop follows the link in slot 3
		// while the low nibble of the header cell is 9, and stops as soon as the link drops below
		// 512.
		if (unchecked((nuint)((nint)(p))) >= unchecked((nuint)((nint)(512)))) {
			while ((unchecked((int)(p->_o_i_nsr__cell)) & 15) == 9) {
				p = unchecked((Pocket*)((p)[3]));
				if (unchecked((nuint)((nint)(p))) < unchecked((nuint)((nint)(512))))
					break;
			}
		}
		// The result is the pocket itself when its low nibble is 3 or its low 16 bits equal 20805,
		// and a null pocket otherwise, so callers can test the result against null.
		return(((unchecked((int)(p->_o_i_nsr__cell)) & 15) == 3) || (unchecked((short)(p->_o_i_nsr__cell)) == 20805))?p:((Pocket*)((nint)(0)));
	}

	/// <summary>
	/// An explicit saved type handle takes priority over the object's runtime type. With both
	/// arguments null the result is null, and callers such as _GetBaseImplementation pass that null
	/// on.
	/// </summary>
	public static System.Type GetSavedType(object o, void* type) {
		System.Type t = null;
		if (type != null) {
			t = (System.Type)GetSavedObject(type);
		} else if (o != null)
			t = o.GetType();
		return t;
	}

	/// <summary>
	/// Runs an overload chosen earlier for a method call. The request block brings handles to the
	/// argument array, the candidate overloads, the target instance and the byref wrappers, and it
	/// takes back the result handle, the native_pointer flag and, on failure, the exception data.
	/// The return value is always 0.
	/// </summary>
	public static unsafe int _InvokeMethodMatch(sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl) {
		try {
			int k;
			MethodBase method;
			object[] args;
			object result;
			void* byrefhandle;
			// The tagNET_FROM_APL1 and tagNET_FROM_APL2 casts read the same request block through
			// other layouts to reach the handle fields and the overload index.
			args = (object[])GetSavedObject((void*)(((tagNET_FROM_APL1*)from_apl)->object_id));
			// Class_id holds the saved candidate overload array, and index selects the overload
			// that matched.
			method = (MethodBase)((object[])(GetSavedObject((void*)(((tagNET_FROM_APL1*)from_apl)->class_id))))[((tagNET_FROM_APL2*)from_apl)->index];
			Telsalin.ByRef[] byrefs;
			// A zero instance handle gives a null o, which MethodBase.Invoke accepts when the
			// method is static.
			object o = GetSavedObject((void*)(((tagNET_FROM_APL1*)from_apl)->instance));
			byrefhandle = (void*)(((tagNET_FROM_APL1*)from_apl)->byref_object_id);
			// byrefs is fetched before its handle is freed below. A zero handle gives null here,
			// and the later byrefhandle test keeps FillByRefs from running on that null.
			byrefs = (Telsalin.ByRef[])GetSavedObject(byrefhandle);
			// The argument and byref handles are freed and cleared before the call, so a failing
			// invoke never leaves them allocated; the objects stay alive through the local
			// references.
			DeleteSavedObject((void*)(((tagNET_FROM_APL1*)from_apl)->object_id));
			((tagNET_FROM_APL1*)from_apl)->object_id = 0;
			DeleteSavedObject((void*)(((tagNET_FROM_APL1*)from_apl)->byref_object_id));
			((tagNET_FROM_APL1*)from_apl)->byref_object_id = 0;
			// Native_pointer goes back to 0 first, so an exception path never reports the flag of
			// an earlier call.
			from_apl->native_pointer = 0;
			string name = method.DeclaringType.ToString();
			// For a constructor, delegate types are built by CreateDelegate from the leading
			// arguments, and all other types run the constructor itself. In both cases no instance
			// is needed.
			if (TelsalinNetUtils.IsConstructor(method)) {
				if (IsDelegate(method.DeclaringType) != 0)
					result = CreateDelegate(sdyalog, method.DeclaringType, args);
				else
					result = ((ConstructorInfo)method
				).Invoke(args);
				// A newly constructed object or delegate is always reported with the flag set.
				from_apl->native_pointer = 1;
			}
			else {
				// A base call looks up the method named with a "$BASE" prefix on the declaring
				// type, with the parameter types gathered in at.
				if (((tagNET_FROM_APL1*)from_apl)->is_base != 0) {
					ParameterInfo[] p = method.GetParameters();
					Type[] at = new Type[p.Length];
					string basename = ("$BASE" + method.Name);
					for (k = 0; k < at.Length; k++)
						at[k] = p[k].ParameterType;
					// GetMethod returns null when no method has this name and these exact
					// parameter types, and the Invoke below then throws, which the catch reports
					// through ReportInvokeException.
					method = method.DeclaringType.GetMethod(basename, at);
				}
				// Invoke writes the final values of ref and out parameters back into args, and
				// FillByRefs later copies them from there.
				result = method.Invoke(o, args);
				if (result != null) {
					// should_save_object decides whether the result goes back as an object
					// reference and is given the address of return_object. Its verdict becomes
					// native_pointer, which stays 0 when the result is null.
					from_apl->native_pointer = (should_save_object(result, method, &from_apl->return_object))?1:0;
				}
			}
			// Byref results are copied back only when a byref array was supplied, after the call
			// has updated args.
			if (byrefhandle != null)
				FillByRefs(byrefs, args);
			// A null result is still saved, and the handle is written back in object_id.
			from_apl->object_id = (int)SaveObject(result);
		}
		catch (Exception e) {
			ReportInvokeException(e, from_apl);
		}
		return(0);
	}

	/// <summary>
	/// Runs a chosen property accessor the same way as _InvokeMethodMatch, but without the
	/// constructor and base-call branches. The accessor comes as a MethodBase from the saved
	/// overload array.
	/// </summary>
	public static unsafe int _InvokePropMatch(sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl) {
		try {
			object[] args;
			object result;
			void* byrefhandle;
			args = (object[])GetSavedObject((void*)(((tagNET_FROM_APL1*)from_apl)->object_id));
			MethodBase method = (MethodBase)((object[])(GetSavedObject((void*)(((tagNET_FROM_APL1*)from_apl)->class_id))))[((tagNET_FROM_APL2*)from_apl)->index];
			Telsalin.ByRef[] byrefs;
			object o = GetSavedObject((void*)(((tagNET_FROM_APL1*)from_apl)->instance));
			byrefhandle = (void*)(((tagNET_FROM_APL1*)from_apl)->byref_object_id);
			byrefs = (Telsalin.ByRef[])GetSavedObject(byrefhandle);
			DeleteSavedObject((void*)(((tagNET_FROM_APL1*)from_apl)->object_id));
			((tagNET_FROM_APL1*)from_apl)->object_id = 0;
			DeleteSavedObject((void*)(((tagNET_FROM_APL1*)from_apl)->byref_object_id));
			((tagNET_FROM_APL1*)from_apl)->byref_object_id = 0;
			// Unlike the method path, the property path also frees the overload array in class_id.
			DeleteSavedObject((void*)(((tagNET_FROM_APL1*)from_apl)->class_id));
			((tagNET_FROM_APL1*)from_apl)->class_id = 0;
			from_apl->native_pointer = 0;
			// o is null for a static property. A setter returns nothing, so its Invoke result is
			// null, native_pointer stays 0 and a saved null is written back.
			result = method.Invoke(o, args);
			if (result != null) {
				from_apl->native_pointer = (should_save_object(result, method, &from_apl->return_object))?1:0;
			}
			if (byrefhandle != null)
				FillByRefs(byrefs, args);
			from_apl->object_id = (int)SaveObject(result);
		}
		catch (Exception e) {
			ReportInvokeException(e, from_apl);
		}
		return(0);
	}

	/// <summary>
	/// Returns the name shared by a saved overload array. The result is null when the handle is
	/// empty or the saved object is not a MethodBase array.
	/// </summary>
	public static unsafe string MethodName(void* methods) {
		object ms;
		try {
			ms = GetSavedObject(methods);
			MethodBase[] bms;
			// This cast throws for any saved object that is not a MethodBase array, and the empty
			// catch turns that into a null name.
			bms = (MethodBase[])ms;
			// Only the first overload's name is used, since all entries share a name.
			if (ms != null)
				return(((MemberInfo)(((object[])ms)[0])).Name);
		}
		catch (Exception) {
		}
		return(null);
	}

	/// <summary>
	/// Assigns a value to the field held in a saved FieldInfo array. Only the first entry is used,
	/// and the value is converted to that field's declared type before it is set.
	/// </summary>
	public static unsafe int _SetField(sTelsalinInterfaces* sdyalog, void* handle, void* method, LOCALP* args, ThreadMap* map) {
		FieldInfo[] fs;
		try {
			// Errors on a worker thread are stored in its map; without a map they are returned
			// directly.
			object o = GetSavedObject(handle);
			fs = (FieldInfo[])GetSavedObject(method);
			string name = fs[0].Name;
			// The element index -1 is the same value ConvertArguments passes when it converts a
			// whole nested item to one parameter.
			object v = PockToType(sdyalog, args->lp, -1, fs[0].FieldType);
			fs[0].SetValue(o, v);
		}
		catch (Exception exc) {
			exc = GetInnerException(exc);
			if (map != null)
				if (TelsalinNetUtils.IsThreadAbortException(exc))
					SyncAbortThread(map);
				else
					SetRequestException(map, exc);
			else
				return(ReturnException(sdyalog, exc));
		}
		// 0 means either success or that the error was stored in the thread map; only the path
		// without a map returns the exception's result.
		return(0);
	}

	/// <summary>
	/// Converts the two C strings to .NET strings, keeping null pointers as null, and passes every
	/// other argument unchanged to AddEventHandler, whose result it returns.
	/// </summary>
	public static unsafe int _SetEventHandler(sTelsalinInterfaces* sdyalog, Type t, object o, int idx, Hashtable d, int inst, int cls, sbyte* name, sbyte* fn) {
		string n;
		if (name != null)
			n = new string(name);
		else
			n = null;
		string f;
		if (fn != null)
			f = new string(fn);
		else
			f = null;
		return(AddEventHandler(sdyalog, t, o, idx, d, inst, cls, n, f));
	}

	/// <summary>
	/// Lists the methods of t with this name under the caller's binding flags. Type.FilterName also
	/// accepts a trailing asterisk as a prefix wildcard. The as cast leaves no null entries,
	/// because only methods were asked for.
	/// </summary>
	public static MethodInfo[] FindMethods(Type t, BindingFlags binding, string name) {
		int j;
		MemberInfo[] mi;
		mi = t.FindMembers(MemberTypes.Method, binding, Type.FilterName, name);
		MethodInfo[] result = new MethodInfo[mi.Length];
		for (j = 0; j < mi.Length; j++)
			result[j] = mi[j]
	 as MethodInfo;
		return(result);
	}

	/// <summary>
	/// Counts the public events with this name, static or instance, so a nonzero result means t has
	/// such an event. name must be a null-terminated string.
	/// </summary>
	public static unsafe int _IsEvent(Type t, sbyte* name) {
		return(t.FindMembers(MemberTypes.Event, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static, Type.FilterName, new string(name)
	).Length);
	}

	/// <summary>
	/// mInfo is changed in place: removed entries are set to null, and result keeps the survivors
	/// in their original order.
	/// </summary>
	public static MemberInfo[] CheckBaseClasses(Type t, MemberInfo[] mInfo) {
		int i;
		int j;
		int k;
		int n = mInfo.Length;
		// A member declared on a base type is dropped when another entry has the same signature
		// text, so the derived override hides it; the count n follows each removal.
		for (i = 0; i < mInfo.Length; i++)
			if (mInfo[i] != null && !mInfo[i].DeclaringType.Equals(t))
				for (j = 0; j < mInfo.Length; j++)
					if (i != j && mInfo[j] != null && mInfo[i] != null && 0 == string.Compare(mInfo[i].ToString(), mInfo[j].ToString())) {
						mInfo[i] = null;
						n--;
					}
		// For t declaring f() and a base type declaring f() with the same text, n goes from 2 to 1
		// and result holds only t's f(). The mInfo[i] != null test in the inner loop stops a
		// removed entry from being counted twice.
		MemberInfo[] result = new MemberInfo[n];
		for (j = k = 0; j < mInfo.Length; j++)
			if (mInfo[j] != null)
				result[k++] = mInfo[j];
		return(result);
	}

	/// <summary>
	/// Counts the survivors first so the result array can be allocated at its exact size, then
	/// copies them in their original order.
	/// </summary>
	public static MemberInfo[] BinOurs(MemberInfo[] Old) {
		int i;
		int j;
		int n = 0;
		MemberInfo[] New;
		// Members whose names start with "$" are generated by the bridge itself, such as the
		// "$BASE" forwarders, and are hidden from the list.
		string strname = "$";
		for (j = 0; j < Old.Length; j++)
			if (!Old[j].Name.StartsWith(strname))
				n++;
		New = new MemberInfo[n];
		for (i = j = 0; i < Old.Length; i++)
			if (!Old[i].Name.StartsWith(strname))
				New[j++] = Old[i];
		return(New);
	}

	/// <summary>
	/// Reads the default property of o and converts it into lp.
	/// </summary>
	public static unsafe void _GetDefaultProperty(sTelsalinInterfaces* sdyalog, object o, Type t, LOCALP* lp) {
		PropertyInfo pi;
		// Failures while getting or setting the default property are ignored and leave lp
		// unchanged.
		string dp = TelsalinNetUtils.FindDefaultProperty(t);
		try {
			if (dp != null) {
				// GetProperty by name throws AmbiguousMatchException when several properties share
				// the name, as indexers can, and GetValue with no index throws for an indexer; the
				// empty catch leaves lp unchanged in both cases.
				pi = t.GetProperty(dp);
				if (pi != null) {
					object v = pi.GetValue(o, null);
					lp->lp = ObjectToPock(sdyalog, v);
				}
			}
		}
		catch (Exception) {
		}
	}

	/// <summary>
	/// Writes lp's value into the default property of o, using the same lookup as
	/// _GetDefaultProperty.
	/// </summary>
	public static unsafe void _SetDefaultProperty(sTelsalinInterfaces* sdyalog, object o, Type t, LOCALP* lp) {
		PropertyInfo pi;
		string dp = TelsalinNetUtils.FindDefaultProperty(t);
		try {
			if (dp != null) {
				pi = t.GetProperty(dp);
				if (pi != null) {
					// PockToObject converts without a target type. If the value does not suit the
					// property, SetValue throws and the catch leaves the property unchanged.
					object v = PockToObject(sdyalog, lp->lp);
					pi.SetValue(o, v, null);
				}
			}
		}
		catch (Exception) {
		}
	}

	public static unsafe int InitBridge(int sdyalog, sbyte* name, void** idomain) {
		return(_InitBridge(sdyalog, name, idomain));
	}

	/// <summary>
	/// Environment.Exit ends the whole process with exit code n and does not return to the caller.
	/// </summary>
	public static void _ExitApplication(int n) {
		Environment.Exit(n);
	}
	public static void ExitApplication(int n) {
		_ExitApplication(n);
	}
	public static unsafe int BinAppDomain(int* sdyalog, void** domain) {
		int result = 0;
		// A null domain handle returns 0 without unloading; on success the handle is cleared so it
		// cannot be freed twice.
		if (*domain != (void*)(0))
			try {
				// The handle is freed by DeleteSavedObject before Unload is attempted. *domain and
				// result change only after Unload returns normally.
				AppDomain.Unload((AppDomain)DeleteSavedObject(*domain));
				*domain = (void*)(0);
				result = 1;
			}
			catch (Exception) {
			}
		return(result);
	}

	public static unsafe Type _IsType(void* ass, string s) {
		Type t = null;
		try {
			// An empty name or a null assembly list gives null; the first assembly that knows the
			// type wins.
			if (ass != null && (s.Length != 0)) {
				// ass is a handle to a saved Assembly array, and null entries in it are skipped.
				// Assembly.GetType returns null for an unknown name instead of throwing. A null s
				// throws inside the try and also gives null, but only when ass is non-null.
				System.Reflection.Assembly[] a = (System.Reflection.Assembly[])GetSavedObject(ass);
				for (int i = 0; i < a.Length; i++) {
					if (a[i] != null) {
						t = a[i].GetType(s);
						if (t != null)
							break;
					}
				}
			}
		}
		catch (Exception) {
		}
		return(t);
	}

	/// <summary>
	/// cp must be null-terminated; the sbyte pointer string constructor reads it as text in the
	/// system's default ANSI code page.
	/// </summary>
	public static unsafe Type _IsType(void* ass, sbyte* cp) {
		string s = new string(cp);
		return(_IsType(ass, s));
	}

	/// <summary>
	/// The three text fields arrive as null-terminated byte strings in the interpreter's character
	/// set and are mapped through AVToString. The handle of the new exception object is returned to
	/// the interpreter.
	/// </summary>
	public static unsafe void* _CreateTelsalinException(int error, byte* msg, byte* stack, byte* source) {
		TelsalinNet.TelsalinException a = new TelsalinNet.TelsalinException(error, AVToString(msg), AVToString(stack), AVToString(source));
		return(SaveObject(a));
	}

	/// <summary>
	/// The message is the text of the character pocket in lp, converted by PockToString; the new
	/// exception's handle is returned.
	/// </summary>
	public static unsafe void* _CreateException(LOCALP* lp) {
		return(SaveObject(new Exception(PockToString(lp->lp))));
	}

	public static void _BridgeStop() {
	}
	public static unsafe int _LoadAssembly(sTelsalinInterfaces* sdyalog, sbyte* file, int win_read) {
		System.Reflection.Assembly ass = null;
		try {
			ass = System.Reflection.Assembly.LoadFrom(new string(file));
			// A load failure returns 0; metadata is read only when win_read is nonzero.
			if (ass != null)
				if (win_read != 0)
					ReadAssembly(sdyalog, ass);
		}
		catch (Exception) {
		}
		// ass stays null when LoadFrom throws, so 0 means the load failed. A failure inside
		// ReadAssembly still returns 1, because ass was already set by then.
		return((null == ass)?0:1);
	}

	/// <summary>
	/// Returns the first assembly whose file name matches, or null.
	/// </summary>
	public static System.Reflection.Assembly FindAssemblyByFile(System.Reflection.Assembly[] all, string name) {
		int i;
		string s;
		string n = Path.GetFileName(name);
		for (i = 0; i < all.Length; i++)
			try {
				// CodeBase is a URI, but Path.GetFileName still takes the text after its last
				// slash. Dynamic assemblies throw on CodeBase and are skipped by the empty catch.
				s = Path.GetFileName(all[i].CodeBase);
				// Assemblies are matched by file name only, ignoring case and folder.
				if (0 == string.Compare(n, s, true))
					return(all[i]);
			}
			catch (Exception) {
			}
		return(null);
	}

	/// <summary>
	/// The base type is saved and its handle returned. It is null for Object and for interfaces,
	/// and also when neither handle yields a type.
	/// </summary>
	public static unsafe void* _GetBaseImplementation(sTelsalinInterfaces* sdyalog, void* handle, void* type) {
		Type t = GetSavedType(GetSavedObject(handle), type);
		if (t != null)
			t = t.BaseType;
		return(SaveObject(t));
	}

	/// <summary>
	/// Searches every assembly loaded in the current domain, in load order, and returns the first
	/// type whose full name matches, or null.
	/// </summary>
	public static Type GetTypeFromCurrentDomain(string name) {
		AppDomain ad = AppDomain.CurrentDomain;
		int i;
		System.Reflection.Assembly[] a;
		Type t = null;
		a = ad.GetAssemblies();
		for (i = 0; i < a.Length; i++) {
			t = a[i].GetType(name);
			if (t != null)
				break;
		}
		return(t);
	}

	/// <summary>
	/// Forces a full collection, so objects reachable only through weak or freed handles can be
	/// reclaimed now. The result is always 1.
	/// </summary>
	public static int _Compact() {
		System.GC.Collect();
		return(1);
	}

	public static unsafe int AddEnum(sTelsalinInterfaces* sdyalog, LOCALP* args, void* hl, void* hr, LOCALP* rslt) {
		// Returns 0 and leaves rslt untouched when either handle is zero or the two values are not
		// of the same enum type.
		if (hl != null && hr != null) {
			Type t1, t2;
			object o1, o2, v;
			o1 = GetSavedObject(hl);
			o2 = GetSavedObject(hr);
			t1 = o1.GetType();
			t2 = o2.GetType();
			if (t1.Equals(t2) && t1.IsEnum) {
				// Enum values of the same type are combined with a bitwise or of their Int32
				// values, so 1 and 4 give 5.
				int vr = (Convert.ToInt32(o2)) | (Convert.ToInt32(o1));
				// For an enum whose underlying type is wider than Int32, Convert.ToInt32 above
				// throws when a value does not fit.
				v = Enum.ToObject(t1, vr);
				rslt->lp = ObjectToPock(sdyalog, v);
				return(1);
			}
		}
		return(0);
	}

	/// <summary>
	/// _RunOperator computes the result from the two saved operands. A null result is still
	/// converted into rslt, and the return value 0 reports it.
	/// </summary>
	public static unsafe int RunBinaryOperator(sTelsalinInterfaces* sdyalog, LOCALP* args, void* hl, void* hr, LOCALP* rslt, sbyte* name, int fn) {
		object o = _RunOperator(sdyalog, args, hl, hr, name, fn);
		rslt->lp = ObjectToPock(sdyalog, o);
		return(((null == o)?0:1));
	}

	/// <summary>
	/// Has the same body as RunBinaryOperator: the operator result is converted into rslt, and 0 is
	/// returned when it is null.
	/// </summary>
	public static unsafe int RunBoolOperator(sTelsalinInterfaces* sdyalog, LOCALP* args, void* hl, void* hr, LOCALP* rslt, sbyte* name, int fn) {
		object o = _RunOperator(sdyalog, args, hl, hr, name, fn);
		rslt->lp = ObjectToPock(sdyalog, o);
		return(((null == o)?0:1));
	}

	/// <summary>
	/// Stops in an attached debugger. Without one, Debugger.Break may offer to launch a debugger.
	/// </summary>
	public static void _InSysError() {
		Debugger.Break();
	}
	/// <summary>
	/// Resolves a type named in an interpreter block. With ptype given it is looked up as a nested
	/// type of that saved type, and otherwise the saved assembly list is searched. The Type found,
	/// or null, is saved and its handle returned.
	/// </summary>
	public static unsafe void* _GetMyType(sTelsalinInterfaces* sdyalog, void* ptype, void* ass, Pocket* nsr) {
		sbyte* cp;
		string s;
		// The name is read as a null-terminated string 28 bytes into the block that slot 7 points
		// to.
		cp = (sbyte*)((nsr[7])) + 28;
		s = AVToString(((byte*)(cp)), strlen(cp));
		Type t;
		// Type.GetNestedType with only a name finds public nested types only, so a non-public
		// nested type gives a null result.
		if (ptype != null)
			t = ((Type)GetSavedObject(ptype)).GetNestedType(s);
		else
			t = _IsType(ass, s);
		return(SaveObject(t));
	}

	/// <summary>
	/// Builds a new array holding all entries of both inputs, in order.
	/// </summary>
	public static Type[] ConcatTypes(Type[] all, Type[] some) {
		int i;
		int j;
		Type[] result = new Type[all.Length + some.Length];
		for (i = 0; i < all.Length; i++)
			result[i] = all[i];
		// i carries on from the first loop, so some is placed right after all. For lengths 2 and 3
		// the result has 5 entries, and some fills indices 2 to 4.
		for (j = 0; j < some.Length; j++, i++)
			result[i] = some[j];
		return(result);
	}

	/// <summary>
	/// Only the first method found with this name decides the flags, so overloads with different
	/// attributes report that first one.
	/// </summary>
	public static unsafe uint _GetMemberFlags(void* type, byte* name, uint nlen) {
		uint flags = 0;
		string mname = AVToString(name, nlen);
		object o = GetSavedObject(type);
		flags = 0;
		// Public, non-public, instance and static methods are all searched; a name with no method
		// returns 0.
		MemberInfo[] mi = ((Type)o).FindMembers(MemberTypes.Method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static, Type.FilterName, mname);
		if (mi.Length > 0) {
			// The member attribute bits are mapped to bridge flags: 64 (virtual) gives 32768, 16
			// (static) adds 64, and any of 6 adds 1.
			if ((uint)((uint)(((MethodBase)mi[0]).Attributes) & 64) != 0)
				flags = 32768;
			if (((uint)(((MethodBase)mi[0]).Attributes) & 16) != 0)
				flags |= 64;
			if (((uint)(((MethodBase)mi[0]).Attributes) & 6) != 0)
				flags |= 1;
		}
		return(flags);
	}

	/// <summary>
	/// Returns 1 when class type ct has a method matching, by name and exact parameter types, the
	/// public instance method of that name on type it.
	/// </summary>
	public static unsafe uint _ClassImplementsMember(void* cType, void* iType, sbyte* name, uint n_len) {
		int i;
		Type[] atypes;
		ParameterInfo[] pinfos;
		MethodInfo info, ifinfo;
		string sname;
		Type ct = GetSavedType(null, cType);
		Type it = GetSavedType(null, iType);
		// n_len gives the length of the name, so name need not be null-terminated.
		sname = new string(name, 0, (int)n_len);
		ifinfo = it.GetMethod(sname, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
		info = null;
		// Class methods are looked up with the public-only GetMethod overload, so an explicit
		// interface implementation, which is private, returns 0.
		if (ifinfo != null) {
			pinfos = ifinfo.GetParameters();
			atypes = new Type[pinfos.Length];
			for (i = 0; i < atypes.Length; i++)
				atypes[i] = pinfos[i].ParameterType;
			// The class method must match the interface method by name and by exact parameter
			// types.
			info = ct.GetMethod(sname, atypes);
		}
		return(((null == info)?(uint)0:(uint)1));
	}

	/// <summary>
	/// Copies each axis of a .NET array into the shape words of pocket p, starting at slot 3. For
	/// bounds 1 to 3 the stored extent is 1 - 1 + 3 = 3. lower, upper and elem need at least Rank
	/// entries, and elem ends holding the lower bound of every axis, the first index of the array.
	/// </summary>
	public static unsafe void SetShapeFromArray(Array a, Pocket* p, int[] lower, int[] upper, int[] elem) {
		int r = a.Rank;
		for (int i = 0; i < r; i++) {
			upper[i] = a.GetUpperBound(i);
			lower[i] = a.GetLowerBound(i);
			((int*)(p + 3 + i))[0] = 1 - (lower[i]) + (upper[i]);
			elem[i] = lower[i];
		}
	}

	/// <summary>
	/// Passes 1 as the third argument, where ObjectToNewPock passes 0; the effect of that flag is
	/// set by the three-argument overload.
	/// </summary>
	public static unsafe Pocket* ObjectToPock(sTelsalinInterfaces* sdyalog, object obj) {
		return(ObjectToPock(sdyalog, obj, 1));
	}

	public static unsafe Pocket* ObjectToNewPock(sTelsalinInterfaces* sdyalog, object obj) {
		return(ObjectToPock(sdyalog, obj, 0));
	}

	/// <summary>
	/// Returns the element count of a pocket as a uint, and 0 for a null pointer. The fill loops
	/// use it as the number of items to copy.
	/// </summary>
	public static unsafe uint Bound(Pocket* p) {
		int rank;
		uint type;
		uint result = 0;
		if (p != null) {
			result = 0;
			// The low four bits of the header cell give the pocket kind; 7 and 15 are the array
			// kinds, whose bound is the product of the shape words.
			type = (unchecked((uint)(p->_o_i_nsr__cell)) & 15);
			switch (type) {
				case 15:
				case 7:
					result = 1;
					// Bits 4 to 7 of the header give the rank, so it is at most 15; rank 0 keeps
					// the bound at 1, a scalar.
					rank = (int)((unchecked((uint)(p->_o_i_nsr__cell)) >> 4) & 15);
					if (rank > 0) {
						// The shape words start at slot 3, one per axis; for shape 2 3 4 the loop
						// yields 24.
						Pocket* px = p + 3;
						int r = rank;
						do {
							result *= (uint)((px++)[0]);
							r--;
						}
						while (r > 0);
					}
					break;
				default:
					// A non-array pocket counts as one element when its low 16 bits are 22741 or
					// when it resolves to a function; anything else has bound 0.
					if (unchecked((short)(p->_o_i_nsr__cell)) == 22741) {
						result = 1;
					}
					else if (_IsFunction(p) != null)
						result = 1;
					break;
			}
		}
		return(result);
	}

	/// <summary>
	/// Maps each byte through the interpreter's atomic vector table, so the result always has
	/// exactly len characters, including any zero bytes in the range.
	/// </summary>
	public static unsafe string AVToString(byte* buf, uint len) {
		uint i;
		char[] cs = new char[(len)];
		cs.Initialize();
		for (i = 0; i < len; i++) {
			int ch = TelsalinNet.AV.ToUnicode(((byte*)(buf))[i]);
			cs[i] = (char)(ch);
		}
		return(new string(cs));
	}

	/// <summary>
	/// buf must be null-terminated; strlen stops at the first zero byte, which is not copied into
	/// the string.
	/// </summary>
	public static unsafe string AVToString(byte* buf) {
		uint len = strlen((sbyte*)(buf));
		return(AVToString(buf, len));
	}

	public static unsafe string PockToString(Pocket* p) {
		// Data begins after the three header slots and one shape slot per axis; the rank is taken
		// from bits 4 to 7 of slot 2, so a rank-2 array starts at slot 5.
		if (p != null)
			return(AVToString(((byte*)(p + 3 + (((p)[2] >> 4) & 15))), Bound(p)));
		else
			return(null);
	}

	/// <summary>
	/// Stores one boolean item at the multi-axis index elem. When inc is nonzero, it then moves
	/// elem to the next index in row-major order, with dims giving the length of each axis.
	/// </summary>
	public static void SetBooleanElement(Array array, int val, uint[] elem, uint[] dims, int inc, int bools) {
		int j;
		int i;
		int k;
		int r = dims.Length;
		// Booleans go to a bool array, otherwise to a byte array holding 0 or 1.
		if (bools != 0)
			array.SetValue((0 == val)?false:true, (int[])(object)elem);
		else
			array.SetValue((byte)((0 == val)?0:1), (int[])(object)elem);
		// The index vector advances like an odometer with the last axis fastest; a full axis
		// resets to 0 and carries into the one before it.
		if (inc != 0) {
			// For dims 2 3 and elem 0 2, the last axis becomes 3, resets to 0 and carries into the
			// first axis, giving 1 0.
			k = r - 1;
			elem[k]++;
			i = k;
			if (i >= 0) {
				do {
					j = i - 1;
					if (elem[i] >= dims[i]) {
						elem[j]++;
						elem[i] = 0;
					}
					i--;
				}
				while (i >= 0);
			}
		}
	}

	/// <summary>
	/// Handles are GCHandle values cast to pointers; an invalid handle yields null instead of
	/// throwing.
	/// </summary>
	public static unsafe object GetSavedObject(void* i) {
		object result = null;
		GCHandle gc;
		try {
			if (i != null) {
				gc = (GCHandle)new IntPtr(i);
				// Target is null for a weak handle whose object has been collected, so callers get
				// null in that case as well.
				result = gc.Target;
			}
		}
		catch (Exception) {
		}
		return(result);
	}

	/// <summary>
	/// Returns the target and frees the handle in one step; the caller must not use the handle
	/// afterwards.
	/// </summary>
	public static unsafe object DeleteSavedObject(void* i) {
		object result = null;
		GCHandle gc;
		if (i != null)
			try {
				gc = (GCHandle)new IntPtr(i);
				result = gc.Target;
				// Freeing a handle twice throws, and that error is swallowed here.
				gc.Free();
			}
			catch (Exception) {
			}
		return(result);
	}

	/// <summary>
	/// Returns -1 only when the handle cannot be freed; a disposal failure still returns 1.
	/// </summary>
	public static unsafe int _Destroy(void* handle, int dispose) {
		object o = null;
		if (handle != null) {
			try {
				GCHandle gc = (GCHandle)new IntPtr(handle);
				o = gc.Target;
				gc.Free();
			}
			catch (Exception) {
				return(-1);
			}
			// Dispose runs after the handle is freed, and only when asked for and when the object
			// implements IDisposable.
			if (o != null && dispose != 0) {
				try {
					IDisposable d = o as IDisposable;
					if (d != null)
						d.Dispose();
				}
				catch (Exception) {
				}
			}
		}
		return(1);
	}

	/// <summary>
	/// A weak handle does not keep the object alive; GetSavedObject on it may later return null.
	/// </summary>
	public static unsafe void* SaveObjectWeak(object @object) {
		IntPtr ip;
		GCHandle gc;
		// The handle's pointer value is what the other methods accept, so weak and normal handles
		// can be passed to the same calls.
		gc = GCHandle.Alloc(@object, GCHandleType.Weak);
		ip = (IntPtr)gc;
		return((void*)(ip));
	}

	public static unsafe uint IsAllocated(void* i) {
		// A null handle reports 1; a collected target reports 0; an invalid handle reports
		// 0xFFFFFFFF.
		uint result = 1;
		if (i != null) {
			try {
				GCHandle gc = (GCHandle)new IntPtr(i);
				result = ((gc.IsAllocated && (null != gc.Target)
			)?(uint)1:(uint)0);
			}
			catch (Exception) {
				result = unchecked((uint)(-1));
			}
		}
		return(result);
	}

	public static unsafe int _Equality(void* id1, void* id2) {
		int result = 0;
		try {
			object o1 = GetSavedObject(id1);
			object o2 = GetSavedObject(id2);
			if (o1 != null && o2 != null) {
				// Identity, not Equals, decides equality, and a null on either side always gives
				// 0.
				result = ReferenceEquals(o1, o2)?1:0;
			}
			else result = 0;
		}
		catch (Exception) {
		}
		return(result);
	}

	/// <summary>
	/// Counts 16-bit units up to the first zero. buf must be non-null and terminated, and an empty
	/// string gives 0.
	/// </summary>
	public static unsafe int wstrlen(ushort* buf) {
		int j = 0;
		if (((ushort*)(buf))[0] != 0) {
			do {
				buf++;
				j++;
			}
			while (((ushort*)(buf))[0] != 0);
		}
		return(j);
	}

	/// <summary>
	/// Each call builds a new MetadataReader for the interface pointer, so no reader state is
	/// shared between calls.
	/// </summary>
	public static unsafe int ReadAssembly(sTelsalinInterfaces* sdyalog, System.Reflection.Assembly Ass) {
		return(new MetadataReader(sdyalog).ReadAssembly(Ass));
	}

	/// <summary>
	/// Reads the metadata of the whole assembly that defines t, not just t. The result is the count
	/// from ReadAssembly, or 0 when the module or assembly is missing.
	/// </summary>
	public static unsafe int ReadMetadata(sTelsalinInterfaces* sdyalog, Type t) {
		int n = 0;
		System.Reflection.Module m = t.Module;
		if (m != null) {
			System.Reflection.Assembly a = m.Assembly;
			if (a != null)
				n = new MetadataReader(sdyalog).ReadAssembly(a);
		}
		return(n);
	}

	/// <summary>
	/// Sums the counts from every assembly loaded in the current domain, each read by its own new
	/// reader.
	/// </summary>
	public static unsafe int _ListAllMetaData(sTelsalinInterfaces* sdyalog) {
		int i;
		int n = 0;
		System.Reflection.Assembly[] a = AppDomain.CurrentDomain.GetAssemblies();
		for (i = 0; i < a.Length; i++) {
			System.Reflection.Assembly x = a[i];
			n += new MetadataReader(sdyalog).ReadAssembly(x);
		}
		return(n);
	}

	/// <summary>
	/// Type.GetType needs an assembly-qualified name unless the type is in the calling assembly or
	/// mscorlib. Otherwise it returns null and the result is 0.
	/// </summary>
	public static unsafe int _InstallMetaDataForType(sTelsalinInterfaces* sdyalog, string type) {
		int n = 0;
		Type t = Type.GetType(type);
		if (t != null) {
			System.Reflection.Module m;
			System.Reflection.Assembly a = null;
			n = 0;
			m = t.Module;
			if (m != null)
				a = m.Assembly;
			if (a != null)
				n = new MetadataReader(sdyalog).ReadAssembly(a);
		}
		return(n);
	}

	/// <summary>
	/// An AssemblyBuilder is an Assembly, so the as cast returns the same object, typed as its base
	/// class.
	/// </summary>
	public static System.Reflection.Assembly CastAssembly(System.Reflection.Emit.AssemblyBuilder ab) {
		return(ab as System.Reflection.Assembly);
	}

	public static string LastName(string FullName) {
		char[] separators = new char[1
	];
		separators[0] = '.';
		// Splitting an empty name gives one empty part, so the result is empty rather than an
		// error.
		string[] parts = FullName.Split(separators);
		// Returns the text after the last dot; a name without dots is returned whole.
		return(parts[parts.Length - 1]);
	}

	/// <summary>
	/// Builds a workspace object from the interpreter's arguments and returns its saved handle.
	/// </summary>
	public static unsafe void* _NewWorkspace(sTelsalinInterfaces* sdyalog, sbyte* name, sbyte* wsid, sbyte* file, int flags, int ptrs, int isolation) {
		void* window;
		window = null;
		try {
			window = SaveObject(new TelsalinWorkspace(sdyalog, name, wsid, file, flags, ptrs, isolation));
		}
		catch (Exception e) {
			// A construction error is shown through _DisplayException and reported by returning a
			// null handle.
			_DisplayException(sdyalog, e, 0);
		}
		return(window);
	}

	/// <summary>
	/// The three emit entry points share one pattern: they resolve the namespace and workspace
	/// handles, then pass the workspace's namespace dictionary to the namespace's emitter. Each
	/// returns 1 once the emitter returns.
	/// </summary>
	public static unsafe int _EmitFunction(void* ws, void* ns, LOCALP* fn) {
		TelsalinNamespace dn = (GetSavedObject(ns) as TelsalinNamespace);
		TelsalinWorkspace dw = (GetSavedObject(ws) as TelsalinWorkspace);
		dn.EmitFunctionOverloads(dw._NamespaceDictionary, fn);
		return(1);
	}

	public static unsafe int _EmitField(void* ws, void* ns, LOCALP* fld, uint flags) {
		TelsalinNamespace dn = (GetSavedObject(ns) as TelsalinNamespace);
		TelsalinWorkspace dw = (GetSavedObject(ws) as TelsalinWorkspace);
		dn.EmitField(dw._NamespaceDictionary, fld, flags);
		return(1);
	}

	public static unsafe int _EmitEvent(void* ws, void* ns, LOCALP* @event) {
		TelsalinNamespace dn = (GetSavedObject(ns) as TelsalinNamespace);
		TelsalinWorkspace dw = (GetSavedObject(ws) as TelsalinWorkspace);
		dn.EmitEvent(dw._NamespaceDictionary, @event);
		return(1);
	}

	/// <summary>
	/// A non-null hNS nests the new namespace under that namespace, and otherwise it is added at
	/// the top level of the workspace. Either way the new object is saved and its handle returned.
	/// </summary>
	public static unsafe void* _NewNamespace(void* hWS, void* hNS, LOCALP* Class, int id, sbyte* name, sbyte* @base, sbyte* ints, sbyte* file, void* asms, int dbg) {
		void* sub;
		if (hNS != null)
			sub = SaveObject((GetSavedObject(hNS) as TelsalinNamespace).AddNamespace(Class, id, name, @base, ints, file, asms, dbg));
		else
			sub = SaveObject((GetSavedObject(hWS) as TelsalinWorkspace).AddNamespace(Class, id, name, @base, ints, file, asms, dbg));
		return(sub);
	}

	/// <summary>
	/// hEmit must be a workspace handle here, while _FinalizeNamespace and _GetTypeBuilder take
	/// namespace handles.
	/// </summary>
	public static unsafe void* _FinalizeWorkspace(void* hEmit, sbyte* name, sbyte* resource, sbyte* wsid) {
		return((GetSavedObject(hEmit) as TelsalinWorkspace).FinalizeWorkspace(name, resource, wsid));
	}

	public static unsafe Type _GetTypeBuilder(void* hEmit) {
		return((GetSavedObject(hEmit) as TelsalinNamespace)
	._TypeBuilder);
	}

	public static unsafe int _FinalizeNamespace(void* hEmit) {
		return((GetSavedObject(hEmit) as TelsalinNamespace).FinalizeNamespace());
	}

	/// <summary>
	/// Matches the simple assembly name, case-sensitively, against each loaded assembly. The first
	/// match in load order wins, and null means none matched.
	/// </summary>
	public static System.Reflection.Assembly FindAssembly(string aName) {
		int i;
		System.Reflection.Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
		for (i = 0; i < assemblies.Length; i++)
			if (0 == string.Compare(assemblies[i].GetName().Name, aName))
				return(assemblies[i]);
		return(null);
	}

	public static System.Reflection.Emit.AssemblyBuilder GetDelegateAssembly() {
		return(TelsalinDelegateAssembly.GetAssembly());
	}

	/// <summary>
	/// Compares the short Name, not FullName, so the first type with that name in any namespace is
	/// returned. Assembly.GetTypes throws ReflectionTypeLoadException when some types in the
	/// assembly cannot be loaded.
	/// </summary>
	public static Type FindType(System.Reflection.Assembly assembly, string Name) {
		int i;
		Type[] types = assembly.GetTypes();
		for (i = 0; i < types.Length; i++)
			if (0 == string.Compare(types[i].Name, Name))
				return(types[i]);
		return(null);
	}

	public static unsafe Delegate CreateDelegate(sTelsalinInterfaces* sdyalog, Type t, object[] Args) {
		int i;
		// The first three constructor arguments carry the delegate target: two integers and a
		// name.
		i = Convert.ToInt32(Args[0]);
		// Convert.ToInt32 accepts any convertible numeric value, so these may arrive as other
		// integer types or as doubles; a double is rounded to the nearest integer, with halves
		// going to even.
		int j = Convert.ToInt32(Args[1]);
		// Args[2] must be a string or null, since any other type makes this cast throw.
		return(CreateNamedDelegate(sdyalog, i, j, t, (string)Args[2]));
	}

	public static void _EmitClearAppDomain() {
	}
	/// <summary>
	/// Builds a temporary namespace over the saved assembly list, uses it only to turn Fn into
	/// function definitions, and then counts how many of those the saved type can override.
	/// </summary>
	public static unsafe uint _FindOverrideTargets(sTelsalinInterfaces* sdyalog, void* type, void* asms, LOCALP* Fn) {
		int i;
		TelsalinNamespace ns = new TelsalinNamespace(sdyalog, asms);
		FunctionDefinition[] rslt;
		uint count = 0;
		Type _type = GetSavedType(null, type);
		rslt = ns.GetFunctionDefinitions(Fn);
		for (i = 0; i < rslt.Length; i++) {
			// Public and non-public instance methods are both considered, matched by name and
			// exact argument types under any calling convention.
			MethodInfo m = _type.GetMethod(rslt[i].Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, CallingConventions.Any | CallingConventions.Standard, rslt[i].ArgTypes, null);
			if (m != null) {
				Type mt = m.ReturnType;
				// Only virtual methods whose return type matches the definition exactly are
				// counted as override targets.
				if (((null == mt) == (null == (rslt[i].ReturnType))) && (((uint)((uint)(m.Attributes) & 64) != 0) && ((mt != null) && (mt.Equals(rslt[i].ReturnType)))))
					count++;
			}
		}
		return(count);
	}

	/// <summary>
	/// These helpers fix the method attributes of emitted members. HideBySig makes a member hide
	/// base members by name and signature rather than by name alone.
	/// </summary>
	public static System.Reflection.Emit.MethodBuilder TypeBuilder_DefineVirtualMethod(System.Reflection.Emit.TypeBuilder _TypeBuilder, string name, Type Result, Type[] ArgTypes) {
		return(_TypeBuilder.DefineMethod(name, MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig, Result, ArgTypes));
	}

	/// <summary>
	/// Family alone gives a protected non-virtual method that derived types can call but not
	/// override.
	/// </summary>
	public static System.Reflection.Emit.MethodBuilder TypeBuilder_DefineMethod(System.Reflection.Emit.TypeBuilder _TypeBuilder, string name, Type Result, Type[] ArgTypes) {
		return(_TypeBuilder.DefineMethod(name, MethodAttributes.Family | MethodAttributes.HideBySig, Result, ArgTypes));
	}

	public static System.Reflection.Emit.MethodBuilder TypeBuilder_DefineFamilyMethod(System.Reflection.Emit.TypeBuilder _TypeBuilder, string name, Type Result, Type[] ArgTypes) {
		return(_TypeBuilder.DefineMethod(name, MethodAttributes.Family | MethodAttributes.Virtual | MethodAttributes.HideBySig, Result, ArgTypes));
	}

	public static System.Reflection.Emit.MethodBuilder TypeBuilder_DefinePrivateMethod(System.Reflection.Emit.TypeBuilder _TypeBuilder, string name, Type Result, Type[] ArgTypes) {
		return(_TypeBuilder.DefineMethod(name, MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.HideBySig, Result, ArgTypes));
	}

	/// <summary>
	/// Static alone leaves the access bits at 0, which is PrivateScope.
	/// </summary>
	public static System.Reflection.Emit.MethodBuilder TypeBuilder_DefineStaticMethod(System.Reflection.Emit.TypeBuilder _TypeBuilder, string name, Type Result, Type[] ArgTypes) {
		return(_TypeBuilder.DefineMethod(name, MethodAttributes.Static, Result, ArgTypes));
	}

	/// <summary>
	/// Defines a public constructor with the standard calling convention; DefineConstructor
	/// supplies the constructor name itself.
	/// </summary>
	public static System.Reflection.Emit.ConstructorBuilder TypeBuilder_DefineConstructor(System.Reflection.Emit.TypeBuilder _TypeBuilder, Type[] ArgTypes) {
		return(_TypeBuilder.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, ArgTypes));
	}

	/// <summary>
	/// Ignores the pocket and scores only by whether t is a delegate type.
	/// </summary>
	public static unsafe int CanCoerceDelegate(Pocket* P, Type t, TypeCode tcode) {
		return(IsDelegate(t));
	}

	/// <summary>
	/// Scores how well interpreter value p fits .NET type t. 0 means it cannot be passed, and
	/// higher numbers mean a better fit, so ScoreArguments can add up parameter scores to compare
	/// overloads. Object pockets, functions and arrays are tested in that order before the general
	/// test.
	/// </summary>
	public static unsafe int CallCanCoerce(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, TypeCode tcode) {
		int result = 0;
		if (unchecked((short)(p->_o_i_nsr__cell)) == 22741) {
			return(CanCoerceObject(sdyalog, p, t, tcode));
		}
		else
			if (_IsFunction(p) != null)
			return(IsDelegate(t));
		else {
			int r = 0;
			Type et;
			uint type = (uint)unchecked((uint)(p->_o_i_nsr__cell)) & 15;
			if (type == 15 || type == 7) {
				et = t;
				// A by-ref parameter is scored by its element type, so ref int is treated like
				// int.
				if (t.IsByRef) {
					et = t.GetElementType();
					tcode = Type.GetTypeCode(et);
				}
				if (t.IsArray) {
					// For a .NET array target the pocket rank must equal the array rank exactly,
					// or the overload cannot match.
					if (((p->_o_i_nsr__cell >> 4) & 15) != t.GetArrayRank())
						return(0);
					// From here on an array target is scored by its element type; result starts at
					// 0 for a kind-7 numeric source and int[], and at 10 for kind 15 or for
					// object[].
					et = t.GetElementType();
					tcode = Type.GetTypeCode(et);
					// A score of 10 is added when the source is not kind 7 or the element type is
					// Object.
					if ((unchecked((uint)(p->_o_i_nsr__cell)) & 15) != 7 || tcode == TypeCode.Object)
						result = 10;
				}
				// Object and System.Array targets accept anything, but only at the low score 4 so
				// that more specific overloads win.
				if (et.Equals(TelsalinNetUtils.typeof_Object()))
					return(result + 4);
				if (TelsalinNetUtils.Type_IsSystemArray(et))
					return(result + 4);
				// Bits 8 to 11 pick the element type of the pocket: 0 character, 1 boolean, 2 to 4
				// integer widths, 5 double, 6 nested.
				switch ((p->_o_i_nsr__cell >> 8) & 15) {
					case 0:
						r = CanCoerceCharacter(p, et, tcode);
						result += r;
						break;
					case 1:
						r = CanCoerceBoolean(p, et, tcode);
						result += r;
						break;
					case 2:
						r = CanCoerceInt8(p, et, tcode);
						result += r;
						break;
					case 3:
						r = CanCoerceInt16(p, et, tcode);
						result += r;
						break;
					case 4:
						r = CanCoerceInt32(p, et, tcode);
						result += r;
						break;
					case 5:
						r = CanCoerceDouble(p, et, tcode);
						result += r;
						break;
					case 6:
						// CanCoerceNested is given t rather than et, because it must see whether
						// the target itself is an array.
						r = CanCoerceNested(sdyalog, p, t, tcode);
						result += r;
						break;
				}
				// A nonzero element score returns at once; only when it is 0 does the general
				// coercion test below get a chance.
				if (r != 0)
					return(result);
			}
			// Non-array pockets, and arrays whose element scoring gave 0, are scored by
			// CanCoerceGeneral, which is added to any 10 already counted.
			result += CanCoerceGeneral(sdyalog, p, t, tcode);
		}
		return(result);
	}

	public static unsafe int CanCoerceBoolean(Pocket* p, Type t, TypeCode tcode) {
		// The scores rank overloads: 200 for an exact match, 50 for a widening numeric or enum
		// target, 0 for none.
		if (tcode == TypeCode.Boolean)
			return(200);
		if (t.IsEnum)
			return(50);
		// Byte, SByte, Int64, UInt64, Decimal and other targets fall to the default case and score
		// 0.
		switch (tcode) {
			case TypeCode.Int16:
			case TypeCode.UInt16:
			case TypeCode.Int32:
			case TypeCode.UInt32:
			case TypeCode.Single:
			case TypeCode.Double:
				return(50);
			default:
				return(0);
		}
	}

	public static unsafe int CanCoerceCharacter(Pocket* p, Type t, TypeCode tcode) {
		// An array target reaches this point after CallCanCoerce has checked the rank, so only a
		// Char element type counts; a string[] target scores 0 here.
		if (t.IsArray) {
			switch (tcode) {
				case TypeCode.Char:
					return(200);
			}
		}
		else {
			// Rank 0 character data matches Char, rank 1 matches String; higher ranks match
			// neither unless the target is an array.
			uint type = (uint)((p->_o_i_nsr__cell >> 4) & 15);
			if (type == 0) {
				switch (tcode) {
					case TypeCode.Char:
						return(200);
				}
			}
			else if (type == 1) {
				switch (tcode) {
					case TypeCode.String:
						return(150);
				}
			}
		}
		return(0);
	}

	public static unsafe int CanCoerceDouble(Pocket* p, Type t, TypeCode tcode) {
		switch (tcode) {
			// Double targets score 210, above every other exact match, so a double argument always
			// prefers a Double overload; Single scores 60.
			case TypeCode.Double:
				return(210);
			case TypeCode.Single:
				return(60);
			default:
				return(0);
		}
	}

	public static unsafe int CanCoerceNested(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, TypeCode tcode) {
		int result = 0;
		// A scalar nested pocket is scored by the single pocket it encloses, in slot 3.
		if (((p->_o_i_nsr__cell) & 240) == 0)
			result = CallCanCoerce(sdyalog, (Pocket*)((p)[3]), t, tcode);
		else if (t.IsArray) {
			Type et = t.GetElementType();
			TypeCode ettc = Type.GetTypeCode(et);
			// For an array target only the first enclosed item is scored, as a sample for the
			// whole array.
			Pocket* pa = p + 3 + (((p)[2] >> 4) & 15);
			result = CallCanCoerce(sdyalog, (Pocket*)(pa[0]), et, ettc);
		}
		return(result);
	}

	/// <summary>
	/// Scores a pocket that wraps a .NET object. The object is recovered with NSRtoObject, and then
	/// the byref wrapper, null, instance-of and general conversion tests run in that order, so the
	/// first one that passes decides the score.
	/// </summary>
	public static unsafe int CanCoerceObject(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, TypeCode tcode) {
		object a = NSRtoObject(sdyalog, p);
		// ByRef and array parameters accept a ByRef wrapper object with a full score of 200.
		if (t.IsByRef || TelsalinNetUtils.Type_IsArray(t)) {
			Telsalin.ByRef bref = Telsalin.ByRef.Convert(a);
			if (bref != null) {
				return(200);
			}
		}
		// A null object matches any parameter whose type code is Object.
		if (a == null && tcode == TypeCode.Object) {
			return(200);
		}
		// An exact fit scores 200, but a parameter typed Object scores only 4, so overloads with a
		// specific parameter type win.
		if (t.IsInstanceOfType(a))
			return(((t.Equals(TelsalinNetUtils.typeof_Object()))?4:200));
		// A conversion found only by CanCoerceGeneral scores 2, the lowest nonzero score here.
		if (CanCoerceGeneral(sdyalog, p, t, tcode) != 0)
			return(2);
		// An enum value passed to a non-enum Int32 parameter scores 50, the same as a widening
		// numeric conversion.
		if (!t.IsEnum && tcode == TypeCode.Int32 && a != null && a.GetType().IsEnum)
			return(50);
		return(0);
	}

	/// <summary>
	/// Public entry point that forwards to CallCanCoerce unchanged.
	/// </summary>
	public static unsafe int CanCoerce(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, TypeCode tcode) {
		return(CallCanCoerce(sdyalog, p, t, tcode));
	}

	/// <summary>
	/// Adds up the per-parameter scores of one overload. The argument pocket is either a nested
	/// vector holding one item per parameter, or a single value scored against every parameter in
	/// turn. Scores 200 and 50 give 250, and a 0 for any parameter makes the total 0.
	/// </summary>
	public static unsafe int ScoreArguments(sTelsalinInterfaces* sdyalog, Pocket* p, ParameterInfo[] @params) {
		int k;
		int r;
		uint type;
		uint ptype;
		int result = 0;
		type = unchecked((uint)(p->_o_i_nsr__cell));
		ptype = type & 15;
		if (ptype == 15 || ptype == 7) {
			// Arrays of rank 2 or more are rejected at once with score 0; bits 4 to 7 above 1 mean
			// rank over 1.
			if (((type & (uint)240) > (uint)16))
				return(0);
		}
		// With no parameters the loop does not run and the total is 0, the same value as a
		// rejected overload.
		for (k = 0; k < @params.Length; k++) {
			Type pt = @params[k].ParameterType;
			TypeCode tc = Type.GetTypeCode(pt);
			type = unchecked((uint)(p->_o_i_nsr__cell));
			ptype = type & 15;
			if (ptype == 15 || ptype == 7) {
				uint arank = (type >> 4) & 15;
				if (arank <= 1) {
					// Bits 8 to 11 equal to 6 (1536) mark a nested array; then argument k is the
					// pocket pointer stored after the shape, at slot rank+3+k.
					if ((type & (uint)3840) == (uint)1536) {
						// Any parameter that scores 0 makes the whole overload score 0, so one
						// unconvertible argument rules the overload out.
						r = CallCanCoerce(sdyalog, (Pocket*)((p)[((int)arank) + 3 + k]), pt, tc);
						if (r == 0)
							return(0);
					}
					else {
						r = CallCanCoerce(sdyalog, p, pt, tc);
						if (r == 0)
							return(0);
					}
					result += r;
					continue;
				}
			}
			r = CallCanCoerce(sdyalog, p, pt, tc);
			if (r == 0)
				return(0);
			result += r;
		}
		return(result);
	}

	/// <summary>
	/// Converts the interpreter arguments into an array with exactly one entry per parameter, each
	/// converted to that parameter's declared type.
	/// </summary>
	public static unsafe object[] ConvertArguments(sTelsalinInterfaces* sdyalog, Pocket* p, ParameterInfo[] @params) {
		int j;
		uint pa_type;
		uint type;
		object[] result = new object[@params.Length];
		for (j = 0; j < @params.Length; j++) {
			// Slot 2 holds the same header bits that other methods read through _o_i_nsr__cell:
			// rank in bits 4 to 7 and element kind in bits 8 to 11.
			type = unchecked((uint)(((uint*)(p + 2))[0]));
			// For a nested vector each parameter takes its own item from slot rank+3+j; otherwise
			// the whole pocket is passed together with the parameter index j.
			if ((type & 3840) == 1536) {
				pa_type = (type >> 4) & 15;
				if (pa_type <= 1) {
					result[j] = PockToType(sdyalog, (Pocket*)((p)[((int)pa_type) + j + 3]), -1, @params[j].ParameterType);
					continue;
				}
			}
			// When PockToType reaches one of the typed converters, item j of a simple vector is
			// read, so 1 2 3 passed to three integer parameters gives 1, 2 and 3.
			result[j] = PockToType(sdyalog, p, j, @params[j].ParameterType);
		}
		return(result);
	}

	public static unsafe int FindMatch(sTelsalinInterfaces* sdyalog, MethodBase[] info, LOCALP* Args, int verbose) {
		return(FindMatch(sdyalog, info, Args, verbose, null));
	}

	/// <summary>
	/// Byref wrappers and arguments are matched by index, and slots without a wrapper are left
	/// alone. byrefs must not be longer than Args.
	/// </summary>
	public static void FillByRefs(Telsalin.ByRef[] byrefs, object[] Args) {
		for (int i = 0; i < byrefs.Length; i++)
			if (byrefs[i] != null)
				byrefs[i].Value = Args[i];
	}

	public static void _RemoveAllEvents(object o, Hashtable d) {
		IDictionaryEnumerator f = d.GetEnumerator();
		// Every stored handler is removed from the event with the same name on o.
		if (f.MoveNext()) {
			do {
				string name;
				Delegate fptr;
				name = f.Key as string;
				fptr = f.Value as Delegate;
				// Only public events, static or instance, are looked up, the same search that
				// _IsEvent uses.
				EventInfo ei = (((EventInfo)o.GetType().FindMembers(MemberTypes.Event, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static, Type.FilterName, name
			)[0])
			 as EventInfo);
				ei.RemoveEventHandler(o, fptr);
			}
			while (f.MoveNext());
		}
	}

	/// <summary>
	/// Invokes a saved method on a saved target with saved arguments, and returns the saved result
	/// through irslt. The method and argument handles are freed only after the call returns
	/// normally.
	/// </summary>
	public static unsafe int CallEvent(sTelsalinInterfaces* sdyalog, void* handle, void* iargs, void* imethod, void** irslt) {
		try {
			MethodInfo method;
			object h, r;
			object[] args;
			method = (MethodInfo)GetSavedObject(imethod);
			h = GetSavedObject(handle);
			args = (object[])GetSavedObject(iargs);
			*irslt = SaveObject(method.Invoke(h, args));
			DeleteSavedObject(imethod);
			DeleteSavedObject(iargs);
		}
		catch (Exception e) {
			// The exception goes to ReturnException as caught, without the GetInnerException step
			// the other invoke paths apply.
			return(ReturnException(sdyalog, e));
		}
		return(0);
	}

	/// <summary>
	/// Creates an empty array of element type et with the same rank, lengths and lower bounds as
	/// old. For bounds 1 to 4 on one axis, the length is 4 + (1 - 1) = 4 and the lower bound stays
	/// 1.
	/// </summary>
	public static Array CreateArrayCopy(Array old, Type et) {
		int i;
		int r = old.Rank;
		int[] l;
		int[] s = new int[r
	];
		s.Initialize();
		l = new int[r];
		l.Initialize();
		for (i = 0; i < r; i++)
			l[i] = old.GetLowerBound(i);
		// Sizes and lower bounds are both copied, so non-zero-based arrays keep their bounds.
		for (i = 0; i < r; i++)
			s[i] = old.GetUpperBound(i) + (1 - l[i]);
		return(Array.CreateInstance(et, s, l));
	}

	/// <summary>
	/// Copies old into a new array of element type et, visiting the elements in row-major order.
	/// </summary>
	public static Array CopyArray(Array old, Type et) {
		int[] index;
		int j;
		int n;
		int r;
		int subscript;
		object val;
		int[] s;
		int underBound;
		Array @new = CreateArrayCopy(old, et);
		// underBound is the total element count over all axes, and s holds the length of each
		// axis, which limits the odometer.
		underBound = old.Length;
		r = old.Rank;
		s = new int[r];
		s.Initialize();
		index = new int[r];
		index.Initialize();
		for (j = 0; j < r; j++)
			s[j] = 1 - (old.GetLowerBound(j)) + (old.GetUpperBound(j));
		for (n = 0; n < r; n++)
			index[n] = 0;
		// Values are converted element by element to the new type, so a narrowing conversion that
		// overflows throws.
		for (subscript = 0; subscript < underBound; subscript++) {
			// For a 2 by 3 array, index visits 0 0, 0 1, 0 2, 1 0, 1 1 and 1 2. Convert.ChangeType
			// needs values that implement IConvertible.
			val = old.GetValue(index);
			val = Convert.ChangeType(val, et);
			@new.SetValue(val, index);
			// The index is not advanced after the last element, so the carry never runs past axis
			// 0.
			if (subscript < (underBound - 1)) {
				j = r - 1;
				index[j]++;
				n = j;
				if (n >= 0) {
					j = n - 1;
					do {
						if (index[n] >= s[n]) {
							index[j]++;
							index[n] = 0;
						}
						n--;
						j--;
					}
					while (n >= 0);
				}
			}
		}
		return(@new);
	}

	/// <summary>
	/// Allocates a zero-based .NET array whose lengths are the pocket's shape words, so a 2 by 3
	/// pocket gives a [2,3] array. ArrayElementType chooses the element type.
	/// </summary>
	public static unsafe Array CreateSimpleArray(Pocket* p, Type t) {
		int k;
		int r = (int)((p->_o_i_nsr__cell >> 4) & 15);
		int[] s = new int[r];
		s.Initialize();
		for (k = 0; k < r; k++)
			s[k] = (int)(p + 3 + k)[0];
		return(Array.CreateInstance(ArrayElementType(t, p), s));
	}

	/// <summary>
	/// The fill methods below share one pattern. Each reads the rank and shape words, then walks
	/// every element in row-major order, writing either the converted nested item or the next item
	/// of simple data, and advances index like an odometer. They differ only in the pointer type
	/// used to read simple data and in the value type written.
	/// </summary>
	public static unsafe void APLCHARFillArrayChar(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array array) {
		int[] index;
		int j;
		uint i;
		int n;
		int r;
		Pocket* pa;
		uint[] s;
		uint underBound;
		sbyte* ch = (sbyte*)(p + 3 + (((p)[2] >> 4) & 15));
		underBound = Bound(p);
		r = (int)((p->_o_i_nsr__cell >> 4) & 15);
		index = new int[r];
		index.Initialize();
		s = new uint[r];
		s.Initialize();
		for (j = 0; j < r; j++) {
			pa = p + 3 + j;
			s[j] = unchecked((uint)((pa)[0]));
			index[j] = 0;
		}
		for (i = 0; i < underBound; i++) {
			// Nested pockets convert each item through PockToType; simple data is read directly
			// from the data area.
			if ((unchecked((uint)p[2]) & 3840) == 1536) {
				pa = (Pocket*)((p)[3 + (int)(((p)[2] >> 4) & 15) + (int)i]);
				array.SetValue(PockToType(sdyalog, pa, -1, ArrayElementType(t, p)), index);
			}
			else {
				ushort c = (ushort)(TelsalinNet.AV.ToUnicode((byte)((ch++)[0])));
				array.SetValue((char)(c), index);
			}
			// This is the same odometer step as CopyArray: the last axis moves fastest and carries
			// toward axis 0.
			if (i < (underBound - 1)) {
				j = r - 1;
				index[j]++;
				n = j;
				if (n >= 0) {
					j = n - 1;
					do {
						if (index[n] >= s[n]) {
							index[j]++;
							index[n] = 0;
						}
						n--;
						j--;
					}
					while (n >= 0);
				}
			}
		}
	}

	/// <summary>
	/// Fills a Byte array from one-byte items.
	/// </summary>
	public static unsafe void APLSINTFillArrayByte(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array array) {
		int[] index;
		int j;
		uint i;
		int n;
		int r;
		Pocket* pa;
		uint[] s;
		uint underBound;
		sbyte* b = (sbyte*)(p + 3 + (((p)[2] >> 4) & 15));
		underBound = Bound(p);
		r = (int)((p->_o_i_nsr__cell >> 4) & 15);
		index = new int[r];
		index.Initialize();
		s = new uint[r];
		s.Initialize();
		for (j = 0; j < r; j++) {
			pa = p + 3 + j;
			s[j] = unchecked((uint)((pa)[0]));
			index[j] = 0;
		}
		for (i = 0; i < underBound; i++) {
			if ((unchecked((uint)p[2]) & 3840) == 1536) {
				pa = (Pocket*)((p)[3 + (int)(((p)[2] >> 4) & 15) + (int)i]);
				array.SetValue(PockToType(sdyalog, pa, -1, ArrayElementType(t, p)), index);
			}
			else {
				// The signed byte is cast to byte in unchecked arithmetic, so -1 is stored as 255.
				byte c = (byte)((b++)[0]);
				array.SetValue((byte)(c), index);
			}
			if (i < (underBound - 1)) {
				j = r - 1;
				index[j]++;
				n = j;
				if (n >= 0) {
					j = n - 1;
					do {
						if (index[n] >= s[n]) {
							index[j]++;
							index[n] = 0;
						}
						n--;
						j--;
					}
					while (n >= 0);
				}
			}
		}
	}

	/// <summary>
	/// Fills an Int16 array from one-byte items.
	/// </summary>
	public static unsafe void APLSINTFillArrayInt16(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array array) {
		int[] index;
		int j;
		uint i;
		int n;
		int r;
		Pocket* pa;
		uint[] s;
		uint underBound;
		sbyte* b = (sbyte*)(p + 3 + (((p)[2] >> 4) & 15));
		underBound = Bound(p);
		r = (int)((p->_o_i_nsr__cell >> 4) & 15);
		index = new int[r];
		index.Initialize();
		s = new uint[r];
		s.Initialize();
		for (j = 0; j < r; j++) {
			pa = p + 3 + j;
			s[j] = unchecked((uint)((pa)[0]));
			index[j] = 0;
		}
		for (i = 0; i < underBound; i++) {
			if ((unchecked((uint)p[2]) & 3840) == 1536) {
				pa = (Pocket*)((p)[3 + (int)(((p)[2] >> 4) & 15) + (int)i]);
				array.SetValue(PockToType(sdyalog, pa, -1, ArrayElementType(t, p)), index);
			}
			else {
				// Each signed byte is sign-extended, so -1 stays -1.
				short c = (short)((b++)[0]);
				array.SetValue(c, index);
			}
			if (i < (underBound - 1)) {
				j = r - 1;
				index[j]++;
				n = j;
				if (n >= 0) {
					j = n - 1;
					do {
						if (index[n] >= s[n]) {
							index[j]++;
							index[n] = 0;
						}
						n--;
						j--;
					}
					while (n >= 0);
				}
			}
		}
	}

	/// <summary>
	/// Fills a UInt16 array from one-byte items.
	/// </summary>
	public static unsafe void APLSINTFillArrayUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array array) {
		int[] index;
		int j;
		uint i;
		int n;
		int r;
		Pocket* pa;
		uint[] s;
		uint underBound;
		byte* b = (byte*)(p + 3 + (((p)[2] >> 4) & 15));
		underBound = Bound(p);
		r = (int)((p->_o_i_nsr__cell >> 4) & 15);
		index = new int[r];
		index.Initialize();
		s = new uint[r];
		s.Initialize();
		for (j = 0; j < r; j++) {
			pa = p + 3 + j;
			s[j] = unchecked((uint)((pa)[0]));
			index[j] = 0;
		}
		for (i = 0; i < underBound; i++) {
			if ((unchecked((uint)p[2]) & 3840) == 1536) {
				pa = (Pocket*)((p)[3 + (int)(((p)[2] >> 4) & 15) + (int)i]);
				array.SetValue(PockToType(sdyalog, pa, -1, ArrayElementType(t, p)), index);
			}
			else {
				// The data is read through a byte pointer, so a stored -1 becomes 255 rather than
				// 65535.
				ushort c = (ushort)((b++)[0]);
				array.SetValue((ushort)(c), index);
			}
			if (i < (underBound - 1)) {
				j = r - 1;
				index[j]++;
				n = j;
				if (n >= 0) {
					j = n - 1;
					do {
						if (index[n] >= s[n]) {
							index[j]++;
							index[n] = 0;
						}
						n--;
						j--;
					}
					while (n >= 0);
				}
			}
		}
	}

	/// <summary>
	/// Fills an Int32 array from one-byte items, sign-extending each one.
	/// </summary>
	public static unsafe void APLSINTFillArrayInt32(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array array) {
		int[] index;
		int j;
		uint i;
		int n;
		int r;
		Pocket* pa;
		uint[] s;
		uint underBound;
		sbyte* b = (sbyte*)(p + 3 + (((p)[2] >> 4) & 15));
		underBound = Bound(p);
		r = (int)((p->_o_i_nsr__cell >> 4) & 15);
		index = new int[r];
		index.Initialize();
		s = new uint[r];
		s.Initialize();
		for (j = 0; j < r; j++) {
			pa = p + 3 + j;
			s[j] = unchecked((uint)((pa)[0]));
			index[j] = 0;
		}
		for (i = 0; i < underBound; i++) {
			if ((unchecked((uint)p[2]) & 3840) == 1536) {
				pa = (Pocket*)((p)[3 + (int)(((p)[2] >> 4) & 15) + (int)i]);
				array.SetValue(PockToType(sdyalog, pa, -1, ArrayElementType(t, p)), index);
			}
			else {
				int c = (int)((b++)[0]);
				array.SetValue(c, index);
			}
			if (i < (underBound - 1)) {
				j = r - 1;
				index[j]++;
				n = j;
				if (n >= 0) {
					j = n - 1;
					do {
						if (index[n] >= s[n]) {
							index[j]++;
							index[n] = 0;
						}
						n--;
						j--;
					}
					while (n >= 0);
				}
			}
		}
	}

	/// <summary>
	/// Fills a UInt32 array from one-byte items read unsigned, so a stored -1 becomes 255.
	/// </summary>
	public static unsafe void APLSINTFillArrayUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array array) {
		int[] index;
		int j;
		uint i;
		int n;
		int r;
		Pocket* pa;
		uint[] s;
		uint underBound;
		byte* b = (byte*)(p + 3 + (((p)[2] >> 4) & 15));
		underBound = Bound(p);
		r = (int)((p->_o_i_nsr__cell >> 4) & 15);
		index = new int[r];
		index.Initialize();
		s = new uint[r];
		s.Initialize();
		for (j = 0; j < r; j++) {
			pa = p + 3 + j;
			s[j] = unchecked((uint)((pa)[0]));
			index[j] = 0;
		}
		for (i = 0; i < underBound; i++) {
			if ((unchecked((uint)p[2]) & 3840) == 1536) {
				pa = (Pocket*)((p)[3 + (int)(((p)[2] >> 4) & 15) + (int)i]);
				array.SetValue(PockToType(sdyalog, pa, -1, ArrayElementType(t, p)), index);
			}
			else {
				uint c = (uint)((b++)[0]);
				array.SetValue((uint)(c), index);
			}
			if (i < (underBound - 1)) {
				j = r - 1;
				index[j]++;
				n = j;
				if (n >= 0) {
					j = n - 1;
					do {
						if (index[n] >= s[n]) {
							index[j]++;
							index[n] = 0;
						}
						n--;
						j--;
					}
					while (n >= 0);
				}
			}
		}
	}

	/// <summary>
	/// Fills a Double array from signed one-byte items; every value in the range -128 to 127 is
	/// exact in a double.
	/// </summary>
	public static unsafe void APLSINTFillArrayDouble(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array array) {
		int[] index;
		int j;
		uint i;
		int n;
		int r;
		Pocket* pa;
		uint[] s;
		uint underBound;
		sbyte* b = (sbyte*)(p + 3 + (((p)[2] >> 4) & 15));
		underBound = Bound(p);
		r = (int)((p->_o_i_nsr__cell >> 4) & 15);
		index = new int[r];
		index.Initialize();
		s = new uint[r];
		s.Initialize();
		for (j = 0; j < r; j++) {
			pa = p + 3 + j;
			s[j] = unchecked((uint)((pa)[0]));
			index[j] = 0;
		}
		for (i = 0; i < underBound; i++) {
			if ((unchecked((uint)p[2]) & 3840) == 1536) {
				pa = (Pocket*)((p)[3 + (int)(((p)[2] >> 4) & 15) + (int)i]);
				array.SetValue(PockToType(sdyalog, pa, -1, ArrayElementType(t, p)), index);
			}
			else {
				double c = (double)((b++)[0]);
				array.SetValue(c, index);
			}
			if (i < (underBound - 1)) {
				j = r - 1;
				index[j]++;
				n = j;
				if (n >= 0) {
					j = n - 1;
					do {
						if (index[n] >= s[n]) {
							index[j]++;
							index[n] = 0;
						}
						n--;
						j--;
					}
					while (n >= 0);
				}
			}
		}
	}

	/// <summary>
	/// Fills a Single array from signed one-byte items; every value in the range -128 to 127 is
	/// exact in a float.
	/// </summary>
	public static unsafe void APLSINTFillArraySingle(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array array) {
		int[] index;
		int j;
		uint i;
		int n;
		int r;
		Pocket* pa;
		uint[] s;
		uint underBound;
		sbyte* b = (sbyte*)(p + 3 + (((p)[2] >> 4) & 15));
		underBound = Bound(p);
		r = (int)((p->_o_i_nsr__cell >> 4) & 15);
		index = new int[r];
		index.Initialize();
		s = new uint[r];
		s.Initialize();
		for (j = 0; j < r; j++) {
			pa = p + 3 + j;
			s[j] = unchecked((uint)((pa)[0]));
			index[j] = 0;
		}
		for (i = 0; i < underBound; i++) {
			if ((unchecked((uint)p[2]) & 3840) == 1536) {
				pa = (Pocket*)((p)[3 + (int)(((p)[2] >> 4) & 15) + (int)i]);
				array.SetValue(PockToType(sdyalog, pa, -1, ArrayElementType(t, p)), index);
			}
			else {
				float c = (float)((b++)[0]);
				array.SetValue(c, index);
			}
			if (i < (underBound - 1)) {
				j = r - 1;
				index[j]++;
				n = j;
				if (n >= 0) {
					j = n - 1;
					do {
						if (index[n] >= s[n]) {
							index[j]++;
							index[n] = 0;
						}
						n--;
						j--;
					}
					while (n >= 0);
				}
			}
		}
	}

	/// <summary>
	/// Fills a Byte array from two-byte items.
	/// </summary>
	public static unsafe void APLINTGFillArrayByte(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array array) {
		int[] index;
		int j;
		uint i;
		int n;
		int r;
		Pocket* pa;
		uint[] s;
		uint underBound;
		short* b = (short*)(p + 3 + (((p)[2] >> 4) & 15));
		underBound = Bound(p);
		r = (int)((p->_o_i_nsr__cell >> 4) & 15);
		index = new int[r];
		index.Initialize();
		s = new uint[r];
		s.Initialize();
		for (j = 0; j < r; j++) {
			pa = p + 3 + j;
			s[j] = unchecked((uint)((pa)[0]));
			index[j] = 0;
		}
		for (i = 0; i < underBound; i++) {
			if ((unchecked((uint)p[2]) & 3840) == 1536) {
				pa = (Pocket*)((p)[3 + (int)(((p)[2] >> 4) & 15) + (int)i]);
				array.SetValue(PockToType(sdyalog, pa, -1, ArrayElementType(t, p)), index);
			}
			else {
				// Only the low byte of each 16-bit item is kept, so 300 becomes 44 and -1 becomes
				// 255.
				byte c = (byte)((b++)[0]);
				array.SetValue((byte)(c), index);
			}
			if (i < (underBound - 1)) {
				j = r - 1;
				index[j]++;
				n = j;
				if (n >= 0) {
					j = n - 1;
					do {
						if (index[n] >= s[n]) {
							index[j]++;
							index[n] = 0;
						}
						n--;
						j--;
					}
					while (n >= 0);
				}
			}
		}
	}

	/// <summary>
	/// Fills an Int16 array from two-byte items, copying each value unchanged.
	/// </summary>
	public static unsafe void APLINTGFillArrayInt16(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array array) {
		int[] index;
		int j;
		uint i;
		int n;
		int r;
		Pocket* pa;
		uint[] s;
		uint underBound;
		short* b = (short*)(p + 3 + (((p)[2] >> 4) & 15));
		underBound = Bound(p);
		r = (int)((p->_o_i_nsr__cell >> 4) & 15);
		index = new int[r];
		index.Initialize();
		s = new uint[r];
		s.Initialize();
		for (j = 0; j < r; j++) {
			pa = p + 3 + j;
			s[j] = unchecked((uint)((pa)[0]));
			index[j] = 0;
		}
		for (i = 0; i < underBound; i++) {
			if ((unchecked((uint)p[2]) & 3840) == 1536) {
				pa = (Pocket*)((p)[3 + (int)(((p)[2] >> 4) & 15) + (int)i]);
				array.SetValue(PockToType(sdyalog, pa, -1, ArrayElementType(t, p)), index);
			}
			else {
				short c = (short)((b++)[0]);
				array.SetValue(c, index);
			}
			if (i < (underBound - 1)) {
				j = r - 1;
				index[j]++;
				n = j;
				if (n >= 0) {
					j = n - 1;
					do {
						if (index[n] >= s[n]) {
							index[j]++;
							index[n] = 0;
						}
						n--;
						j--;
					}
					while (n >= 0);
				}
			}
		}
	}

	/// <summary>
	/// Fills a UInt16 array from two-byte items.
	/// </summary>
	public static unsafe void APLINTGFillArrayUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array array) {
		int[] index;
		int j;
		uint i;
		int n;
		int r;
		Pocket* pa;
		uint[] s;
		uint underBound;
		ushort* b = (ushort*)(p + 3 + (((p)[2] >> 4) & 15));
		underBound = Bound(p);
		r = (int)((p->_o_i_nsr__cell >> 4) & 15);
		index = new int[r];
		index.Initialize();
		s = new uint[r];
		s.Initialize();
		for (j = 0; j < r; j++) {
			pa = p + 3 + j;
			s[j] = unchecked((uint)((pa)[0]));
			index[j] = 0;
		}
		for (i = 0; i < underBound; i++) {
			if ((unchecked((uint)p[2]) & 3840) == 1536) {
				pa = (Pocket*)((p)[3 + (int)(((p)[2] >> 4) & 15) + (int)i]);
				array.SetValue(PockToType(sdyalog, pa, -1, ArrayElementType(t, p)), index);
			}
			else {
				// Items are read through a ushort pointer, so -1 becomes 65535.
				ushort c = (ushort)((b++)[0]);
				array.SetValue((ushort)(c), index);
			}
			if (i < (underBound - 1)) {
				j = r - 1;
				index[j]++;
				n = j;
				if (n >= 0) {
					j = n - 1;
					do {
						if (index[n] >= s[n]) {
							index[j]++;
							index[n] = 0;
						}
						n--;
						j--;
					}
					while (n >= 0);
				}
			}
		}
	}

	/// <summary>
	/// Fills an Int32 array from signed two-byte items, sign-extending each one.
	/// </summary>
	public static unsafe void APLINTGFillArrayInt32(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array array) {
		int[] index;
		int j;
		uint i;
		int n;
		int r;
		Pocket* pa;
		uint[] s;
		uint underBound;
		short* b = (short*)(p + 3 + (((p)[2] >> 4) & 15));
		underBound = Bound(p);
		r = (int)((p->_o_i_nsr__cell >> 4) & 15);
		index = new int[r];
		index.Initialize();
		s = new uint[r];
		s.Initialize();
		for (j = 0; j < r; j++) {
			pa = p + 3 + j;
			s[j] = unchecked((uint)((pa)[0]));
			index[j] = 0;
		}
		for (i = 0; i < underBound; i++) {
			if ((unchecked((uint)p[2]) & 3840) == 1536) {
				pa = (Pocket*)((p)[3 + (int)(((p)[2] >> 4) & 15) + (int)i]);
				array.SetValue(PockToType(sdyalog, pa, -1, ArrayElementType(t, p)), index);
			}
			else {
				int c = (int)((b++)[0]);
				array.SetValue(c, index);
			}
			if (i < (underBound - 1)) {
				j = r - 1;
				index[j]++;
				n = j;
				if (n >= 0) {
					j = n - 1;
					do {
						if (index[n] >= s[n]) {
							index[j]++;
							index[n] = 0;
						}
						n--;
						j--;
					}
					while (n >= 0);
				}
			}
		}
	}

	/// <summary>
	/// Fills a UInt32 array from two-byte items.
	/// </summary>
	public static unsafe void APLINTGFillArrayUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array array) {
		int[] index;
		int j;
		uint i;
		int n;
		int r;
		Pocket* pa;
		uint[] s;
		uint underBound;
		ushort* b = (ushort*)(p + 3 + (((p)[2] >> 4) & 15));
		underBound = Bound(p);
		r = (int)((p->_o_i_nsr__cell >> 4) & 15);
		index = new int[r];
		index.Initialize();
		s = new uint[r];
		s.Initialize();
		for (j = 0; j < r; j++) {
			pa = p + 3 + j;
			s[j] = unchecked((uint)((pa)[0]));
			index[j] = 0;
		}
		for (i = 0; i < underBound; i++) {
			if ((unchecked((uint)p[2]) & 3840) == 1536) {
				pa = (Pocket*)((p)[3 + (int)(((p)[2] >> 4) & 15) + (int)i]);
				array.SetValue(PockToType(sdyalog, pa, -1, ArrayElementType(t, p)), index);
			}
			else {
				// The items are zero-extended through ushort, so -1 becomes 65535 rather than
				// 4294967295.
				uint c = (uint)((b++)[0]);
				array.SetValue((uint)(c), index);
			}
			if (i < (underBound - 1)) {
				j = r - 1;
				index[j]++;
				n = j;
				if (n >= 0) {
					j = n - 1;
					do {
						if (index[n] >= s[n]) {
							index[j]++;
							index[n] = 0;
						}
						n--;
						j--;
					}
					while (n >= 0);
				}
			}
		}
	}

	/// <summary>
	/// Fills a Double array from signed two-byte items, each of which is exact in a double.
	/// </summary>
	public static unsafe void APLINTGFillArrayDouble(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array array) {
		int[] index;
		int j;
		uint i;
		int n;
		int r;
		Pocket* pa;
		uint[] s;
		uint underBound;
		short* b = (short*)(p + 3 + (((p)[2] >> 4) & 15));
		underBound = Bound(p);
		r = (int)((p->_o_i_nsr__cell >> 4) & 15);
		index = new int[r];
		index.Initialize();
		s = new uint[r];
		s.Initialize();
		for (j = 0; j < r; j++) {
			pa = p + 3 + j;
			s[j] = unchecked((uint)((pa)[0]));
			index[j] = 0;
		}
		for (i = 0; i < underBound; i++) {
			if ((unchecked((uint)p[2]) & 3840) == 1536) {
				pa = (Pocket*)((p)[3 + (int)(((p)[2] >> 4) & 15) + (int)i]);
				array.SetValue(PockToType(sdyalog, pa, -1, ArrayElementType(t, p)), index);
			}
			else {
				double c = (double)((b++)[0]);
				array.SetValue(c, index);
			}
			if (i < (underBound - 1)) {
				j = r - 1;
				index[j]++;
				n = j;
				if (n >= 0) {
					j = n - 1;
					do {
						if (index[n] >= s[n]) {
							index[j]++;
							index[n] = 0;
						}
						n--;
						j--;
					}
					while (n >= 0);
				}
			}
		}
	}

	/// <summary>
	/// Fills a Single array from signed two-byte items; every 16-bit value is exact in a float.
	/// </summary>
	public static unsafe void APLINTGFillArraySingle(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array array) {
		int[] index;
		int j;
		uint i;
		int n;
		int r;
		Pocket* pa;
		uint[] s;
		uint underBound;
		short* b = (short*)(p + 3 + (((p)[2] >> 4) & 15));
		underBound = Bound(p);
		r = (int)((p->_o_i_nsr__cell >> 4) & 15);
		index = new int[r];
		index.Initialize();
		s = new uint[r];
		s.Initialize();
		for (j = 0; j < r; j++) {
			pa = p + 3 + j;
			s[j] = unchecked((uint)((pa)[0]));
			index[j] = 0;
		}
		for (i = 0; i < underBound; i++) {
			if ((unchecked((uint)p[2]) & 3840) == 1536) {
				pa = (Pocket*)((p)[3 + (int)(((p)[2] >> 4) & 15) + (int)i]);
				array.SetValue(PockToType(sdyalog, pa, -1, ArrayElementType(t, p)), index);
			}
			else {
				float c = (float)((b++)[0]);
				array.SetValue(c, index);
			}
			if (i < (underBound - 1)) {
				j = r - 1;
				index[j]++;
				n = j;
				if (n >= 0) {
					j = n - 1;
					do {
						if (index[n] >= s[n]) {
							index[j]++;
							index[n] = 0;
						}
						n--;
						j--;
					}
					while (n >= 0);
				}
			}
		}
	}

	/// <summary>
	/// Fills an Int32 array from four-byte items, copying each value unchanged.
	/// </summary>
	public static unsafe void APLLONGFillArrayInt32(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array array) {
		int[] index;
		int j;
		uint i;
		int n;
		int r;
		Pocket* pa;
		uint[] s;
		uint underBound;
		int* b = (int*)(p + 3 + (((p)[2] >> 4) & 15));
		underBound = Bound(p);
		r = (int)((p->_o_i_nsr__cell >> 4) & 15);
		index = new int[r];
		index.Initialize();
		s = new uint[r];
		s.Initialize();
		for (j = 0; j < r; j++) {
			pa = p + 3 + j;
			s[j] = unchecked((uint)((pa)[0]));
			index[j] = 0;
		}
		for (i = 0; i < underBound; i++) {
			if ((unchecked((uint)p[2]) & 3840) == 1536) {
				pa = (Pocket*)((p)[3 + (int)(((p)[2] >> 4) & 15) + (int)i]);
				array.SetValue(PockToType(sdyalog, pa, -1, ArrayElementType(t, p)), index);
			}
			else {
				int c = (int)((b++)[0]);
				array.SetValue(c, index);
			}
			if (i < (underBound - 1)) {
				j = r - 1;
				index[j]++;
				n = j;
				if (n >= 0) {
					j = n - 1;
					do {
						if (index[n] >= s[n]) {
							index[j]++;
							index[n] = 0;
						}
						n--;
						j--;
					}
					while (n >= 0);
				}
			}
		}
	}

	/// <summary>
	/// Fills a UInt32 array from four-byte items.
	/// </summary>
	public static unsafe void APLLONGFillArrayUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array array) {
		int[] index;
		int j;
		uint i;
		int n;
		int r;
		Pocket* pa;
		uint[] s;
		uint underBound;
		uint* b = (uint*)(p + 3 + (((p)[2] >> 4) & 15));
		underBound = Bound(p);
		r = (int)((p->_o_i_nsr__cell >> 4) & 15);
		index = new int[r];
		index.Initialize();
		s = new uint[r];
		s.Initialize();
		for (j = 0; j < r; j++) {
			pa = p + 3 + j;
			s[j] = unchecked((uint)((pa)[0]));
			index[j] = 0;
		}
		for (i = 0; i < underBound; i++) {
			if ((unchecked((uint)p[2]) & 3840) == 1536) {
				pa = (Pocket*)((p)[3 + (int)(((p)[2] >> 4) & 15) + (int)i]);
				array.SetValue(PockToType(sdyalog, pa, -1, ArrayElementType(t, p)), index);
			}
			else {
				// Items are read through a uint pointer, so the bits are kept and -1 becomes
				// 4294967295.
				uint c = (uint)((b++)[0]);
				array.SetValue((uint)(c), index);
			}
			if (i < (underBound - 1)) {
				j = r - 1;
				index[j]++;
				n = j;
				if (n >= 0) {
					j = n - 1;
					do {
						if (index[n] >= s[n]) {
							index[j]++;
							index[n] = 0;
						}
						n--;
						j--;
					}
					while (n >= 0);
				}
			}
		}
	}

	/// <summary>
	/// Fills a Double array from four-byte items; every 32-bit integer is exact in a double.
	/// </summary>
	public static unsafe void APLLONGFillArrayDouble(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array array) {
		int[] index;
		int j;
		uint i;
		int n;
		int r;
		Pocket* pa;
		uint[] s;
		uint underBound;
		int* b = (int*)(p + 3 + (((p)[2] >> 4) & 15));
		underBound = Bound(p);
		r = (int)((p->_o_i_nsr__cell >> 4) & 15);
		index = new int[r];
		index.Initialize();
		s = new uint[r];
		s.Initialize();
		for (j = 0; j < r; j++) {
			pa = p + 3 + j;
			s[j] = unchecked((uint)((pa)[0]));
			index[j] = 0;
		}
		for (i = 0; i < underBound; i++) {
			if ((unchecked((uint)p[2]) & 3840) == 1536) {
				pa = (Pocket*)((p)[3 + (int)(((p)[2] >> 4) & 15) + (int)i]);
				array.SetValue(PockToType(sdyalog, pa, -1, ArrayElementType(t, p)), index);
			}
			else {
				double c = (double)((b++)[0]);
				array.SetValue(c, index);
			}
			if (i < (underBound - 1)) {
				j = r - 1;
				index[j]++;
				n = j;
				if (n >= 0) {
					j = n - 1;
					do {
						if (index[n] >= s[n]) {
							index[j]++;
							index[n] = 0;
						}
						n--;
						j--;
					}
					while (n >= 0);
				}
			}
		}
	}

	/// <summary>
	/// Fills a Single array from four-byte integer items.
	/// </summary>
	public static unsafe void APLLONGFillArraySingle(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array array) {
		int[] index;
		int j;
		uint i;
		int n;
		int r;
		Pocket* pa;
		uint[] s;
		uint underBound;
		int* b = (int*)(p + 3 + (((p)[2] >> 4) & 15));
		underBound = Bound(p);
		r = (int)((p->_o_i_nsr__cell >> 4) & 15);
		index = new int[r];
		index.Initialize();
		s = new uint[r];
		s.Initialize();
		for (j = 0; j < r; j++) {
			pa = p + 3 + j;
			s[j] = unchecked((uint)((pa)[0]));
			index[j] = 0;
		}
		for (i = 0; i < underBound; i++) {
			if ((unchecked((uint)p[2]) & 3840) == 1536) {
				pa = (Pocket*)((p)[3 + (int)(((p)[2] >> 4) & 15) + (int)i]);
				array.SetValue(PockToType(sdyalog, pa, -1, ArrayElementType(t, p)), index);
			}
			else {
				// A float keeps 24 bits of precision, so large values are rounded: 16777217
				// becomes 16777216.
				float c = (float)((b++)[0]);
				array.SetValue(c, index);
			}
			if (i < (underBound - 1)) {
				j = r - 1;
				index[j]++;
				n = j;
				if (n >= 0) {
					j = n - 1;
					do {
						if (index[n] >= s[n]) {
							index[j]++;
							index[n] = 0;
						}
						n--;
						j--;
					}
					while (n >= 0);
				}
			}
		}
	}

	/// <summary>
	/// Fills a Single array from eight-byte floating items.
	/// </summary>
	public static unsafe void APLDOUBFillArraySingle(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array array) {
		int[] index;
		int j;
		uint i;
		int n;
		int r;
		Pocket* pa;
		uint[] s;
		uint underBound;
		double* b = (double*)(p + 3 + (((p)[2] >> 4) & 15));
		underBound = Bound(p);
		r = (int)((p->_o_i_nsr__cell >> 4) & 15);
		index = new int[r];
		index.Initialize();
		s = new uint[r];
		s.Initialize();
		for (j = 0; j < r; j++) {
			pa = p + 3 + j;
			s[j] = unchecked((uint)((pa)[0]));
			index[j] = 0;
		}
		for (i = 0; i < underBound; i++) {
			if ((unchecked((uint)p[2]) & 3840) == 1536) {
				pa = (Pocket*)((p)[3 + (int)(((p)[2] >> 4) & 15) + (int)i]);
				array.SetValue(PockToType(sdyalog, pa, -1, ArrayElementType(t, p)), index);
			}
			else {
				// Narrowing to float rounds to the nearest float, and values beyond the float
				// range become infinity.
				float c = (float)((b++)[0]);
				array.SetValue(c, index);
			}
			if (i < (underBound - 1)) {
				j = r - 1;
				index[j]++;
				n = j;
				if (n >= 0) {
					j = n - 1;
					do {
						if (index[n] >= s[n]) {
							index[j]++;
							index[n] = 0;
						}
						n--;
						j--;
					}
					while (n >= 0);
				}
			}
		}
	}

	/// <summary>
	/// Fills a Double array from eight-byte floating items, copying each value unchanged.
	/// </summary>
	public static unsafe void APLDOUBFillArrayDouble(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array array) {
		int[] index;
		int j;
		uint i;
		int n;
		int r;
		Pocket* pa;
		uint[] s;
		uint underBound;
		double* b = (double*)(p + 3 + (((p)[2] >> 4) & 15));
		underBound = Bound(p);
		r = (int)((p->_o_i_nsr__cell >> 4) & 15);
		index = new int[r];
		index.Initialize();
		s = new uint[r];
		s.Initialize();
		for (j = 0; j < r; j++) {
			pa = p + 3 + j;
			s[j] = unchecked((uint)((pa)[0]));
			index[j] = 0;
		}
		for (i = 0; i < underBound; i++) {
			if ((unchecked((uint)p[2]) & 3840) == 1536) {
				pa = (Pocket*)((p)[3 + (int)(((p)[2] >> 4) & 15) + (int)i]);
				array.SetValue(PockToType(sdyalog, pa, -1, ArrayElementType(t, p)), index);
			}
			else {
				double c = (double)((b++)[0]);
				array.SetValue(c, index);
			}
			if (i < (underBound - 1)) {
				j = r - 1;
				index[j]++;
				n = j;
				if (n >= 0) {
					j = n - 1;
					do {
						if (index[n] >= s[n]) {
							index[j]++;
							index[n] = 0;
						}
						n--;
						j--;
					}
					while (n >= 0);
				}
			}
		}
	}

	/// <summary>
	/// Fills an array from a pocket of pointers. Nested pockets take the PockToType branch for
	/// every item, and the other branch reads 32-bit words.
	/// </summary>
	public static unsafe void APLPNTRFillArrayint(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array array) {
		int[] index;
		int j;
		uint i;
		int n;
		int r;
		Pocket* pa;
		uint[] s;
		uint underBound;
		int* b = (int*)(p + 3 + (((p)[2] >> 4) & 15));
		underBound = Bound(p);
		r = (int)((p->_o_i_nsr__cell >> 4) & 15);
		index = new int[r];
		index.Initialize();
		s = new uint[r];
		s.Initialize();
		for (j = 0; j < r; j++) {
			pa = p + 3 + j;
			s[j] = unchecked((uint)((pa)[0]));
			index[j] = 0;
		}
		for (i = 0; i < underBound; i++) {
			if ((unchecked((uint)p[2]) & 3840) == 1536) {
				pa = (Pocket*)((p)[3 + (int)(((p)[2] >> 4) & 15) + (int)i]);
				array.SetValue(PockToType(sdyalog, pa, -1, ArrayElementType(t, p)), index);
			}
			else {
				int c = (int)((b++)[0]);
				array.SetValue(c, index);
			}
			if (i < (underBound - 1)) {
				j = r - 1;
				index[j]++;
				n = j;
				if (n >= 0) {
					j = n - 1;
					do {
						if (index[n] >= s[n]) {
							index[j]++;
							index[n] = 0;
						}
						n--;
						j--;
					}
					while (n >= 0);
				}
			}
		}
	}

	public static unsafe int APLBOOLFillArrayBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array array) {
		return(0);
	}

	/// <summary>
	/// Converts a nested pocket. An array target is filled item by item. A scalar target with el
	/// set converts the el-th pointer after the shape words, with element index 0. Otherwise the
	/// whole pocket goes to PockToObject.
	/// </summary>
	public static unsafe object APLPNTRToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object result;
		if (t.IsArray) {
			Array a = CreateSimpleArray(p, t);
			result = a;
			APLPNTRFillArrayint(sdyalog, p, t, a);
		}
		else
			if (el >= 0)
			result = PockToType(sdyalog, (Pocket*)((p)[3 + (int)(((p)[2] >> 4) & 15) + el]), 0, t);
		else
			result = PockToObject(sdyalog, p);
		return(result);
	}

	/// <summary>
	/// el is not used: the whole character data of p becomes one string, so the text abc gives
	/// "abc" even for el 1.
	/// </summary>
	public static unsafe object APLCHARToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		string s = PockToString(p);
		object result = s;
		if (t.IsArray) {
			// An array target receives the whole text as a single-element string array.
			string[] ast = new string[1];
			ast[0] = s;
			result = ast;
		}
		return(result);
	}

	public static unsafe object APLPNTRToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(APLPNTRToObject(sdyalog, p, el, t));
	}

	/// <summary>
	/// Converts character data to a Char value or a char array, mapping each byte through the
	/// atomic vector.
	/// </summary>
	public static unsafe object APLCHARToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		int i;
		object result;
		char[] cs;
		int underBound;
		ushort c, s;
		if (t.IsArray) {
			// Only rank-1 character data becomes a char array directly; other ranks go to the
			// general converter.
			if ((p->_o_i_nsr__cell & 240) == 16) {
				// A character vector of length 3 gives a char array of 3, with one character for
				// each stored byte.
				underBound = (int)Bound(p);
				cs = new char[underBound];
				cs.Initialize();
				sbyte* b = (sbyte*)(p + 3 + (((p)[2] >> 4) & 15));
				for (i = 0; i < underBound; i++)
					cs[i] = (char)(TelsalinNet.AV.ToUnicode(((byte*)(b))[i]));
				result = cs;
			}
			else
				result = APLCHARToObject(sdyalog, p, el, t);
		}
		else
			if (el >= 0) {
			// Characters are stored as one byte each and mapped to Unicode through the
			// interpreter's atomic vector.
			s = (ushort)(TelsalinNet.AV.ToUnicode(((byte*)(p + 3 + (((p)[2] >> 4) & 15)))[el]));
			result = (char)(s);
		}
		else {
			// With no element index the first stored character is used, so the text abc gives 'a'.
			c = (ushort)(TelsalinNet.AV.ToUnicode(((byte*)(p + 3 + (((p)[2] >> 4) & 15)))[0]));
			result = (char)(c);
		}
		return(result);
	}

	public static unsafe int error(Pocket* p, int el, Type t) {
		return(0);
	}

	/// <summary>
	/// Throws OverflowException on every call and never returns a value.
	/// </summary>
	public static unsafe int overflow(Pocket* p, int el, Type t) {
		throw(new OverflowException());
	}

	public static unsafe object APLCHARToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLCHARToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLCHARToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLCHARToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLCHARToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLCHARToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLCHARToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLCHARToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLCHARToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLBOOLToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLBOOLToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLBOOLToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLSINTToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLSINTToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLINTGToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLINTGToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLLONGToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLLONGToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLLONGToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLLONGToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLLONGToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLDOUBToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLDOUBToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLDOUBToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLDOUBToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLDOUBToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLDOUBToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLDOUBToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLDOUBToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLDOUBToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLPNTRToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLPNTRToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLPNTRToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLPNTRToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLPNTRToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLPNTRToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLPNTRToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLPNTRToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLPNTRToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	public static unsafe object APLPNTRToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		return(null);
	}

	/// <summary>
	/// For an array target, a rank-1 array is filled with one block copy by Marshal.Copy, and
	/// higher ranks go through the element loop.
	/// </summary>
	public static unsafe object APLSINTToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object result;
		byte b;
		if (t.IsArray) {
			Array a = CreateSimpleArray(p, t);
			result = a;
			if (a.Rank == 1)
				Marshal.Copy(new IntPtr((void*)(p + 3 + (((p)[2] >> 4) & 15))), (byte[])a, 0, a.Length);
			else
				APLSINTFillArrayByte(sdyalog, p, t, a);
		}
		else {
			// A negative element index is clamped to 0, so a scalar read uses the first data item.
			if (el <= 0)
				el = 0;
			if (el >= 0) {
				// For a one-byte vector 10 20 30 and el 2, the byte read is 30; a signed -1
				// becomes 255.
				b = ((byte*)(p + 3 + (((p)[2] >> 4) & 15)))[el];
				result = b;
			}
			else
				result = PockToObject(sdyalog, p);
		}
		return(result);
	}

	/// <summary>
	/// Reads one-byte items and sign-extends each one, so -1 stays -1 as an Int16.
	/// </summary>
	public static unsafe object APLSINTToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object result;
		if (t.IsArray) {
			Array a = CreateSimpleArray(p, t);
			result = a;
			APLSINTFillArrayInt16(sdyalog, p, t, a);
		}
		else {
			if (el <= 0)
				el = 0;
			if (el >= 0) {
				short b = ((sbyte*)(p + 3 + (((p)[2] >> 4) & 15)))[el];
				result = b;
			}
			else
				result = PockToObject(sdyalog, p);
		}
		return(result);
	}

	/// <summary>
	/// Reads one-byte items through a byte pointer, so a stored -1 becomes 255 as a UInt16.
	/// </summary>
	public static unsafe object APLSINTToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object result;
		if (t.IsArray) {
			Array a = CreateSimpleArray(p, t);
			result = a;
			APLSINTFillArrayUInt16(sdyalog, p, t, a);
		}
		else {
			if (el <= 0)
				el = 0;
			if (el >= 0) {
				ushort b = ((byte*)(p + 3 + (((p)[2] >> 4) & 15)))[el];
				result = b;
			}
			else
				result = PockToObject(sdyalog, p);
		}
		return(result);
	}

	/// <summary>
	/// Reads one-byte items and sign-extends each one into an Int32.
	/// </summary>
	public static unsafe object APLSINTToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object result;
		if (t.IsArray) {
			Array a = CreateSimpleArray(p, t);
			result = a;
			APLSINTFillArrayInt32(sdyalog, p, t, a);
		}
		else {
			if (el <= 0)
				el = 0;
			if (el >= 0) {
				result = (int)(((sbyte*)(p + 3 + (((p)[2] >> 4) & 15)))[el]);
			}
			else
				result = PockToObject(sdyalog, p);
		}
		return(result);
	}

	/// <summary>
	/// Reads one-byte items unsigned, so a stored -1 becomes 255 as a UInt32.
	/// </summary>
	public static unsafe object APLSINTToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object result;
		if (t.IsArray) {
			Array a = CreateSimpleArray(p, t);
			result = a;
			APLSINTFillArrayUInt32(sdyalog, p, t, a);
		}
		else {
			if (el <= 0)
				el = 0;
			if (el >= 0) {
				result = (uint)(((byte*)(p + 3 + (((p)[2] >> 4) & 15)))[el]);
			}
			else
				result = PockToObject(sdyalog, p);
		}
		return(result);
	}

	/// <summary>
	/// Reads signed one-byte items and widens each one exactly into a Double.
	/// </summary>
	public static unsafe object APLSINTToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object result;
		if (t.IsArray) {
			Array a = CreateSimpleArray(p, t);
			result = a;
			APLSINTFillArrayDouble(sdyalog, p, t, a);
		}
		else {
			if (el <= 0)
				el = 0;
			if (el >= 0) {
				double b = ((sbyte*)(p + 3 + (((p)[2] >> 4) & 15)))[el];
				result = b;
			}
			else
				result = PockToObject(sdyalog, p);
		}
		return(result);
	}

	/// <summary>
	/// Reads signed one-byte items and widens each one exactly into a Single.
	/// </summary>
	public static unsafe object APLSINTToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object result;
		if (t.IsArray) {
			Array a = CreateSimpleArray(p, t);
			result = a;
			APLSINTFillArraySingle(sdyalog, p, t, a);
		}
		else {
			if (el <= 0)
				el = 0;
			if (el >= 0) {
				float b = ((sbyte*)(p + 3 + (((p)[2] >> 4) & 15)))[el];
				result = b;
			}
			else
				result = PockToObject(sdyalog, p);
		}
		return(result);
	}

	/// <summary>
	/// Converts two-byte items to Byte values.
	/// </summary>
	public static unsafe object APLINTGToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object result;
		if (t.IsArray) {
			Array a = CreateSimpleArray(p, t);
			result = a;
			APLINTGFillArrayByte(sdyalog, p, t, a);
		}
		else {
			if (el <= 0)
				el = 0;
			if (el >= 0) {
				// Only the low byte is kept, so 300 gives 44 and -1 gives 255.
				byte b = (byte)((((short*)(p + 3 + (((p)[2] >> 4) & 15))))[el]);
				result = b;
			}
			else
				result = PockToObject(sdyalog, p);
		}
		return(result);
	}

	/// <summary>
	/// Rank-1 targets copy the 16-bit items in one block with Marshal.Copy, and higher ranks use
	/// the element loop.
	/// </summary>
	public static unsafe object APLINTGToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object result;
		if (t.IsArray) {
			Array a = CreateSimpleArray(p, t);
			result = a;
			if (a.Rank == 1)
				Marshal.Copy(new IntPtr((void*)(p + 3 + (((p)[2] >> 4) & 15))), (short[])a, 0, a.Length);
			else
				APLINTGFillArrayInt16(sdyalog, p, t, a);
		}
		else {
			if (el <= 0)
				el = 0;
			if (el >= 0) {
				short b = (short)((((short*)(p + 3 + (((p)[2] >> 4) & 15))))[el]);
				result = b;
			}
			else
				result = PockToObject(sdyalog, p);
		}
		return(result);
	}

	/// <summary>
	/// When the array is a ushort[], the cast to short[] succeeds, because the runtime treats
	/// same-size signed and unsigned element arrays as compatible; the block copy keeps the bits,
	/// so -1 reads as 65535.
	/// </summary>
	public static unsafe object APLINTGToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object result;
		if (t.IsArray) {
			Array a = CreateSimpleArray(p, t);
			result = a;
			if (a.Rank == 1)
				Marshal.Copy(new IntPtr((void*)(p + 3 + (((p)[2] >> 4) & 15))), (short[])a, 0, a.Length);
			else
				APLINTGFillArrayUInt16(sdyalog, p, t, a);
		}
		else {
			if (el <= 0)
				el = 0;
			if (el >= 0) {
				ushort b = (ushort)((((ushort*)(p + 3 + (((p)[2] >> 4) & 15))))[el]);
				result = b;
			}
			else
				result = PockToObject(sdyalog, p);
		}
		return(result);
	}

	/// <summary>
	/// Reads two-byte items and sign-extends each one into an Int32.
	/// </summary>
	public static unsafe object APLINTGToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object result;
		if (t.IsArray) {
			Array a = CreateSimpleArray(p, t);
			result = a;
			APLINTGFillArrayInt32(sdyalog, p, t, a);
		}
		else {
			if (el <= 0)
				el = 0;
			if (el >= 0) {
				result = (int)(((short*)(p + 3 + (((p)[2] >> 4) & 15)))[el]);
			}
			else
				result = PockToObject(sdyalog, p);
		}
		return(result);
	}

	public static unsafe object APLINTGToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object result;
		if (t.IsArray) {
			Array a = CreateSimpleArray(p, t);
			result = a;
			APLINTGFillArrayUInt32(sdyalog, p, t, a);
		}
		else {
			if (el <= 0)
				el = 0;
			// Items are zero-extended through ushort, so -1 gives 65535.
			if (el >= 0) {
				result = (uint)(((ushort*)(p + 3 + (((p)[2] >> 4) & 15)))[el]);
			}
			else
				result = PockToObject(sdyalog, p);
		}
		return(result);
	}

	/// <summary>
	/// Reads signed two-byte items and widens each one exactly into a Double.
	/// </summary>
	public static unsafe object APLINTGToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object result;
		if (t.IsArray) {
			Array a = CreateSimpleArray(p, t);
			result = a;
			APLINTGFillArrayDouble(sdyalog, p, t, a);
		}
		else {
			if (el <= 0)
				el = 0;
			if (el >= 0) {
				double b = (((short*)(p + 3 + (((p)[2] >> 4) & 15))))[el];
				result = b;
			}
			else
				result = PockToObject(sdyalog, p);
		}
		return(result);
	}

	/// <summary>
	/// Reads signed two-byte items and widens each one exactly into a Single.
	/// </summary>
	public static unsafe object APLINTGToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object result;
		if (t.IsArray) {
			Array a = CreateSimpleArray(p, t);
			result = a;
			APLINTGFillArraySingle(sdyalog, p, t, a);
		}
		else {
			if (el <= 0)
				el = 0;
			if (el >= 0) {
				float b = (((short*)(p + 3 + (((p)[2] >> 4) & 15))))[el];
				result = b;
			}
			else
				result = PockToObject(sdyalog, p);
		}
		return(result);
	}

	/// <summary>
	/// Rank-1 targets copy the 32-bit items in one block with Marshal.Copy, and higher ranks use
	/// the element loop.
	/// </summary>
	public static unsafe object APLLONGToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object result;
		if (t.IsArray) {
			Array a = CreateSimpleArray(p, t);
			result = a;
			if (a.Rank == 1)
				Marshal.Copy(new IntPtr((void*)(p + 3 + (((p)[2] >> 4) & 15))), (int[])a, 0, a.Length);
			else
				APLLONGFillArrayInt32(sdyalog, p, t, a);
		}
		else {
			if (el <= 0)
				el = 0;
			if (el >= 0) {
				result = (int)(((int*)(p + 3 + (((p)[2] >> 4) & 15)))[el]);
			}
			else
				result = PockToObject(sdyalog, p);
		}
		return(result);
	}

	/// <summary>
	/// A uint[] target is block-copied through the same int[] cast, so the bits are kept; a scalar
	/// -1 becomes 4294967295.
	/// </summary>
	public static unsafe object APLLONGToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object result;
		if (t.IsArray) {
			Array a = CreateSimpleArray(p, t);
			result = a;
			if (a.Rank == 1)
				Marshal.Copy(new IntPtr((void*)(p + 3 + (((p)[2] >> 4) & 15))), (int[])a, 0, a.Length);
			else
				APLLONGFillArrayUInt32(sdyalog, p, t, a);
		}
		else {
			if (el <= 0)
				el = 0;
			if (el >= 0) {
				result = (uint)(((int*)(p + 3 + (((p)[2] >> 4) & 15)))[el]);
			}
			else
				result = PockToObject(sdyalog, p);
		}
		return(result);
	}

	/// <summary>
	/// Every 32-bit integer is exact in a double, so this conversion never loses a value.
	/// </summary>
	public static unsafe object APLLONGToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object result;
		if (t.IsArray) {
			Array a = CreateSimpleArray(p, t);
			result = a;
			APLLONGFillArrayDouble(sdyalog, p, t, a);
		}
		else {
			if (el <= 0)
				el = 0;
			if (el >= 0) {
				double b = ((int*)(p + 3 + (((p)[2] >> 4) & 15)))[el];
				result = b;
			}
			else
				result = PockToObject(sdyalog, p);
		}
		return(result);
	}

	/// <summary>
	/// Large 32-bit values round to the nearest float, as in the Single fill loop.
	/// </summary>
	public static unsafe object APLLONGToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object result;
		if (t.IsArray) {
			Array a = CreateSimpleArray(p, t);
			result = a;
			APLLONGFillArraySingle(sdyalog, p, t, a);
		}
		else {
			if (el <= 0)
				el = 0;
			if (el >= 0) {
				float b = ((int*)(p + 3 + (((p)[2] >> 4) & 15)))[el];
				result = b;
			}
			else
				result = PockToObject(sdyalog, p);
		}
		return(result);
	}

	/// <summary>
	/// Rank-1 targets copy the doubles in one block with Marshal.Copy, and higher ranks use the
	/// element loop.
	/// </summary>
	public static unsafe object APLDOUBToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object result;
		if (t.IsArray) {
			Array a = CreateSimpleArray(p, t);
			result = a;
			if (a.Rank == 1)
				Marshal.Copy(new IntPtr((void*)(p + 3 + (((p)[2] >> 4) & 15))), (double[])a, 0, a.Length);
			else
				APLDOUBFillArrayDouble(sdyalog, p, t, a);
		}
		else {
			if (el <= 0)
				el = 0;
			if (el >= 0) {
				double b = (((double*)(p + 3 + (((p)[2] >> 4) & 15))))[el];
				result = b;
			}
			else
				result = PockToObject(sdyalog, p);
		}
		return(result);
	}

	public static unsafe object APLDOUBToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object result;
		if (t.IsArray) {
			Array a = CreateSimpleArray(p, t);
			result = a;
			APLDOUBFillArraySingle(sdyalog, p, t, a);
		}
		else {
			if (el <= 0)
				el = 0;
			if (el >= 0) {
				// Narrowing rounds to the nearest float, and values beyond the float range become
				// infinity.
				float b = (float)((((double*)(p + 3 + (((p)[2] >> 4) & 15))))[el]);
				result = b;
			}
			else
				result = PockToObject(sdyalog, p);
		}
		return(result);
	}

	/// <summary>
	/// The enum converters read an Int32 first and then cast it to the target enum; a null stays
	/// null.
	/// </summary>
	public static unsafe object APLBOOLToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object i = APLBOOLToInt32(sdyalog, p, el, t);
		if (i != null)
			i = Enum.ToObject(t, i);
		return(i);
	}

	public static unsafe object APLSINTToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		// Enum.ToObject also accepts values that match no named member, so 7 on an enum with
		// members 1, 2 and 4 gives their combination without failing.
		object i = APLSINTToInt32(sdyalog, p, el, t);
		if (i != null)
			i = Enum.ToObject(t, i);
		return(i);
	}

	public static unsafe object APLINTGToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object i = APLINTGToInt32(sdyalog, p, el, t);
		if (i != null)
			i = Enum.ToObject(t, i);
		return(i);
	}

	public static unsafe object APLLONGToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		object i = APLLONGToInt32(sdyalog, p, el, t);
		if (i != null)
			i = Enum.ToObject(t, i);
		return(i);
	}

	/// <summary>
	/// Reads the text of a file that starts with a byte-order mark, decoding at most bytes_to_read
	/// bytes after the mark, or the rest of the file when it is -1.
	/// </summary>
	public static char[] __ReadUnicodeFile(string file, int bytes_to_read) {
		int count;
		FileStream fs = null;
		char[] result = null;

		try {
			fs = File.Open(file, FileMode.Open, FileAccess.Read);

			if (fs != null) {

				byte[] b = new byte[2];
				b.Initialize();

				// A file shorter than two bytes leaves the mark bytes at 0 and so returns null.
				count = (int)(fs.Length);
				if (count >= 2)
					fs.Read(b, 0, 2);

				// Only a UTF-8 mark (checked on its first two bytes) or a little-endian UTF-16
				// mark is recognised; any other file gives null.
				if ((byte)(b[0]) == 0xef && (byte)(b[1]) == 0xbb) {

					// The third byte of the UTF-8 mark is read so that decoding starts after it;
					// its value is not compared.
					fs.Read(b, 0, 1);

					// The three mark bytes are subtracted, so a bytes_to_read of -1 means the rest
					// of the file.
					count -= 3;
					if (bytes_to_read == -1)
						bytes_to_read = count;
					byte[] bytes = new byte[bytes_to_read];
					bytes.Initialize();
					fs.Read(bytes, 0, bytes_to_read);
					UTF8Encoding UTF8Enc = new UTF8Encoding();
					// GetCharCount sizes the char array exactly, so the result has no unused
					// trailing slots.
					int chars_needed = UTF8Enc.GetCharCount(bytes, 0, bytes_to_read);
					char[] chars = new char[chars_needed];
					chars.Initialize();
					UTF8Enc.GetChars(bytes, 0, bytes_to_read, chars, 0);

					result = chars;
				}
				else if ((byte)(b[0]) == 0xFF && (byte)(b[1]) == 0xFE) {

					// The two-byte UTF-16 mark is subtracted from the count in the same way.
					count -= 2;
					if (bytes_to_read == -1)
						bytes_to_read = count;

					byte[] bytes = new byte[bytes_to_read];
					bytes.Initialize();

					fs.Read(bytes, 0, bytes_to_read);

					// UnicodeEncoding built with no arguments is little-endian, matching the FF FE
					// mark just tested.
					UnicodeEncoding U16Enc = new UnicodeEncoding();
					int chars_needed = U16Enc.GetCharCount(bytes, 0, bytes_to_read);
					char[] chars = new char[chars_needed];
					chars.Initialize();
					result = chars;
					U16Enc.GetChars(bytes, 0, bytes_to_read, chars, 0);

				}
			}

		}
		catch (Exception) {
			// Any error returns null; the stream is closed either way.
		}
		finally {
			if (fs != null)
				fs.Close();
		}
		return(result);
	}

	public static void dummy() {
	}
	/// <summary>
	/// Returns the native Win32 thread id, which is not the same number as the managed thread id.
	/// </summary>
	public static uint GetThreadId() {
		return(GetCurrentThreadId());
	}

	public static unsafe void SetRequestResult(ThreadMap* map, object result) {
		// A null result is stored as handle 0 instead of a saved null.
		map->rslt_obj = ((result != null)?(int)SaveObject(result):0);
	}

	public static unsafe void SetRequestException(ThreadMap* map, Exception e) {
		if (e != null) {
			map->rexc_obj = (int)SaveObject(e);
			// Signal 90 tells the waiting side that rexc_obj holds an exception; a null exception
			// clears both fields.
			map->SIGNAL = 90;
		}
		else {
			map->rexc_obj = 0;
			map->SIGNAL = 0;
		}
	}

	/// <summary>
	/// Creates the ThreadSync for a native thread map and stores its handle in thread_obj, where
	/// _AbortNetThread later finds it. The result is always 1.
	/// </summary>
	public static unsafe int _CreateNetThread(sTelsalinInterfaces* sdyalog, void* vp) {
		ThreadSync ts = new ThreadSync(sdyalog, (ThreadMap*)vp);
		((ThreadMap*)vp)->thread_obj = (int)SaveObject(ts);
		return(1);
	}

	public static unsafe int _AbortNetThread(void* vp) {
		// The handle is freed and cleared before Abort, so a second abort gets a null object.
		object o = DeleteSavedObject((void*)(((ThreadMap*)vp)->thread_obj));
		((ThreadMap*)vp)->thread_obj = 0;
		return(((ThreadSync)o).Abort());
	}

	public static unsafe int _EnumeratorGetNext(sTelsalinInterfaces* sdyalog, void* handle, LOCALP* lp) {
		int r;
		IEnumerator ie = (IEnumerator)GetSavedObject(handle);
		// Returns 1 with the next item, or 0 at the end, leaving lp unchanged.
		r = (ie.MoveNext())?1:0;
		if (r != 0) {
			object o = ie.Current;
			lp->lp = ObjectToPock(sdyalog, o);
		}
		return(r);
	}

	/// <summary>
	/// Reads a saved enumerator to the end and returns all its items as one array. The return value
	/// is the item count, and lp receives the whole array converted by ObjectToPock.
	/// </summary>
	public static unsafe int _EnumeratorGetAll(sTelsalinInterfaces* sdyalog, void* handle, LOCALP* lp) {
		Array a;
		ArrayList ar;
		IEnumerator ie = (IEnumerator)GetSavedObject(handle);
		// 16 is only the starting capacity; the list grows as items are added.
		ar = new ArrayList(16);
		try {
			// An enumeration error is shown to the user and the items gathered before it are still
			// returned.
			while (ie.MoveNext()) {
				object o = ie.Current;
				ar.Add(o);
			}
		}
		catch (Exception e) {
			_DisplayException(sdyalog, e, 0);
		}
		a = ar.ToArray();
		lp->lp = ObjectToPock(sdyalog, a);
		return(a.Length);
	}

	/// <summary>
	/// Saving d keeps it reachable after this method returns, and only its thunk value goes back to
	/// the caller.
	/// </summary>
	public static unsafe int GetDelegateThunks(sTelsalinInterfaces* sdyalog) {
		ToTelsalinDelegates d = new ToTelsalinDelegates(sdyalog);
		SaveObject(d);
		return(d.thunks);
	}

	public static unsafe void* GetDelegate(sTelsalinInterfaces* sdyalog) {
		IntPtr ip;
		GCHandle gc;
		// The normal handle keeps the delegate object alive until it is explicitly freed.
		gc = GCHandle.Alloc(new ToTelsalinDelegates(sdyalog));
		ip = (IntPtr)gc;
		return((void*)(ip));
	}

	/// <summary>
	/// i must be a handle to a ToTelsalinDelegates object, such as one from GetDelegate; for any
	/// other target the as cast gives null.
	/// </summary>
	public static unsafe int GetThunksFromSavedDelegate(void* i) {
		GCHandle gc;
		gc = (GCHandle)new IntPtr(i);
		return((gc.Target as ToTelsalinDelegates).thunks);
	}

	/// <summary>
	/// Reading Control.Handle creates the native window if it does not exist yet. Objects that are
	/// not controls, null included, give 0.
	/// </summary>
	public static int WinFormsGetControlHandle(object o) {
		Control ctl = o as Control;
		if (ctl != null)
			return((int)(ctl.Handle));
		else
			return(0);
	}

	public static XmlNode FindOrAddChild(XmlDocument Doc, XmlNode top, string name) {
		int i;
		XmlNodeList l = top.ChildNodes;
		int count = l.Count;
		// Returns the first child with exactly this name, comparing case-sensitively, and appends
		// a new element if none exists.
		for (i = 0; i < count; i++)
			if (0 == string.Compare(l.Item(i).Name, name))
				return(l.Item(i));
		// Doc must be the document that owns top, since AppendChild throws for a node created by
		// another document.
		XmlNode o = Doc.CreateElement(name);
		top.AppendChild(o);
		return(o);
	}

	/// <summary>
	/// Returns the attribute with this name, or null when the element does not have it.
	/// </summary>
	public static XmlAttribute GetAttribute(XmlNode node, string name) {
		XmlAttributeCollection a = node.Attributes;
		return(a[name]);
	}

	/// <summary>
	/// Copies the path of the runtime's machine configuration file into the caller's buffer of len
	/// bytes through StringToBuffer, and returns StringToBuffer's result.
	/// </summary>
	public static unsafe int GetNetConfigFile(sbyte* cp, int len) {
		return(StringToBuffer(RuntimeEnvironment.SystemConfigurationFile, cp, len));
	}

	public static int _AddAPLSupport(int is64bit) {
		int i;
		try {
			System.IO.FileInfo[] installed = GetInstalledConfigFiles(is64bit);
			// The whole call fails, returning 0, when any config file throws; files updated before
			// the failure stay changed.
			for (i = 0; i < installed.Length; i++) {
				AddSupportToConfigFile(installed[i].FullName, 1);
			}
			return(1);
		}
		catch (Exception) {
		}
		return(0);
	}

	/// <summary>
	/// Both installer entry points ignore hInstall and differ only in the is64bit flag they pass
	/// on.
	/// </summary>
	public static unsafe int AddAPLSupport(void* hInstall) {
		return(_AddAPLSupport(0));
	}

	public static unsafe int AddAPLSupport64(void* hInstall) {
		return(_AddAPLSupport(1));
	}
}
