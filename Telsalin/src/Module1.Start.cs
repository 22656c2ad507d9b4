using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

unsafe partial class Module1 {

	/// <summary>
	/// A normal GCHandle for the object, as a pointer; null is saved too.
	/// </summary>
	public static unsafe void* SaveObject(object @object) {
		GCHandle gc = GCHandle.Alloc(@object);
		return((void*)(IntPtr)gc);
	}

	/// <summary>
	/// A second normal handle to the object that the handle holds; each is freed on its own.
	/// </summary>
	public static unsafe void* DupSavedObject(void* i) {
		return(SaveObject(GetSavedObject(i)));
	}

	/// <summary>
	/// The interface block and entry table of the interpreter that last started the bridge in this
	/// domain: the runtime that an exported class loads hands them to the class this way.
	/// </summary>
	internal static int started_sdyalog, started_thunks;

	/// <summary>
	/// The entry table for the interpreter. With a domain name the table is made in an AppDomain
	/// of that name, whose handle goes back in idomain for BinAppDomain.
	/// </summary>
	public static unsafe int _InitBridge(int sdyalog, sbyte* name, void** idomain) {
		if (name == null) {
			started_sdyalog = sdyalog;
			return(started_thunks = GetDelegateThunks((sTelsalinInterfaces*)sdyalog));
		}
		AppDomain ad = AppDomain.CreateDomain(new string(name), null, AppDomain.CurrentDomain.SetupInformation);
		Type t = typeof(ToTelsalinDelegates);
		ToTelsalinDelegates d = (ToTelsalinDelegates)ad.CreateInstanceAndUnwrap(t.Assembly.FullName, t.FullName);
		d.SetThunks((sTelsalinInterfaces*)sdyalog);
		*idomain = SaveObject(ad);
		return(d.GetThunksAndStick());
	}

	static int crt_lock;
	internal static int crt_initialized;

	/// <summary>
	/// The C runtime's setup for this module, run once: the lock is taken by spinning on
	/// InterlockedExchange, and the CRT's entry runs for the process attach (1).
	/// </summary>
	public static void __crt_dll_initialize() {
		fixed (int* l = &crt_lock) {
			while (InterlockedExchange(l, 1) != 0)
				Sleep(1);
			if (crt_initialized == 0)
				crt_initialized = _DllMainCRTStartup((void*)Marshal.GetHINSTANCE(typeof(Module1).Module), 1, null);
			InterlockedExchange(l, 0);
		}
	}
}

public partial class ToTelsalinDelegates {

	/// <summary>
	/// For each field of delegates_DotNetFns, in order, a delegate of the del_ type of that name
	/// that runs this object's method of the same name; the delegates stay alive in Fns and their
	/// native-callable pointers lie in one block from the process heap, whose address is thunks.
	/// </summary>
	public unsafe void SetThunks(sTelsalinInterfaces* sdyalog) {
		_sdyalog = sdyalog;
		failed = 0;
		FieldInfo[] fields = typeof(delegates_DotNetFns).GetFields();
		object fns = Fns;
		void** block = (void**)Module1.HeapAlloc(Module1.GetProcessHeap(), 8, (uint)(fields.Length * sizeof(void*)));
		for (int i = 0; i < fields.Length; i++) {
			Delegate d = Thunk(typeof(ToTelsalinDelegates).Assembly.GetType("del_" + fields[i].Name), fields[i].Name);
			fields[i].SetValue(fns, d);
			block[i] = (void*)Marshal.GetFunctionPointerForDelegate(d);
		}
		Fns = (delegates_DotNetFns)fns;
		thunks = (int)block;
	}

	/// <summary>
	/// The del_ forms pass the interface block by reference (or as an int) where the methods take
	/// its address, so each delegate runs a small adapter that hands on the address.
	/// </summary>
	private Delegate Thunk(Type del, string name) {
		MethodInfo invoke = del.GetMethod("Invoke");
		MethodInfo target = typeof(ToTelsalinDelegates).GetMethod(name);
		ParameterInfo[] from = invoke.GetParameters();
		Type[] args = new Type[from.Length + 1];
		args[0] = typeof(ToTelsalinDelegates);
		for (int i = 0; i < from.Length; i++)
			args[i + 1] = from[i].ParameterType;
		DynamicMethod dm = new DynamicMethod(name, invoke.ReturnType, args, typeof(ToTelsalinDelegates), true);
		ILGenerator il = dm.GetILGenerator();
		il.Emit(OpCodes.Ldarg_0);
		for (int i = 0; i < from.Length; i++) {
			il.Emit(OpCodes.Ldarg, (short)(i + 1));
			if (from[i].ParameterType.IsByRef || from[i].ParameterType != target.GetParameters()[i].ParameterType)
				il.Emit(OpCodes.Conv_U);
		}
		il.Emit(OpCodes.Call, target);
		il.Emit(OpCodes.Ret);
		return dm.CreateDelegate(del, this);
	}

	public unsafe void Free() {
		if (thunks != 0)
			Module1.HeapFree(Module1.GetProcessHeap(), 0, (void*)thunks);
		thunks = 0;
	}
}
