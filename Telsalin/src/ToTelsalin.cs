using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

public partial class ToTelsalin {

    /// <summary>
    /// The interpreter's runtime library, found along the PATH.
    /// </summary>
    const string Runtime = "telsalin110.dll";

    /// <summary>
    /// The class of an exported assembly starts the interpreter's runtime: loaded from where it is
    /// found, or (isolated) from a private copy for this domain beside it, after the old copies
    /// there are deleted. Loading it starts the bridge, whose interface block and entry table the
    /// class keeps; the runtime is handed the assembly's workspace and gives the class's index
    /// (0 when the workspace has no such class).
    /// </summary>
    private unsafe int _ToTelsalin(Assembly ass, string name, int dbg, Type t) {
        byte[] ws = ((BinaryAttribute)Attribute.GetCustomAttribute(ass, typeof(BinaryAttribute)))._ws;
        string source = ((TelsalinSourceFileAttribute)Attribute.GetCustomAttribute(ass, typeof(TelsalinSourceFileAttribute))).file;
        int wsdebug = ((TelsalinDebugAttribute)Attribute.GetCustomAttribute(ass, typeof(TelsalinDebugAttribute))).debug;
        _isolation = ((TelsalinIsolationAttribute)Attribute.GetCustomAttribute(ass, typeof(TelsalinIsolationAttribute))).isolation;
        _AssemblyName = ass.GetName().Name;
        debug = dbg;
        sbyte* file = (sbyte*)Marshal.StringToHGlobalAnsi(Runtime);
        sbyte* var = (sbyte*)Marshal.StringToHGlobalAnsi("PATH");
        sbyte* path = (sbyte*)Marshal.AllocHGlobal(260);
        sbyte* wsid = (sbyte*)Marshal.StringToHGlobalAnsi(source);
        sbyte* n = (sbyte*)Marshal.StringToHGlobalAnsi(name);
        try {
            Module1._searchenv(file, var, path);
            if (*path == 0)
                throw new TelsalinLoadException(file);
            string src = new string(path), folder = Path.GetDirectoryName(src);
            HINSTANCE__* lib;
            if (_isolation != 0) {
                DeleteOld(folder);
                lib = MakeTempCopy(src, Path.Combine(folder, Process.GetCurrentProcess().Id + "_ad_" + AppDomain.CurrentDomain.Id + Runtime));
            }
            else
                lib = Module1.LoadLibraryA(path);
            if (lib == null)
                throw new TelsalinLoadException(path);
            sdyalog = my_sdyalog = (sTelsalinInterfaces*)Module1.started_sdyalog;
            _ptrs = Module1.started_thunks;
            delegates = new ToTelsalinDelegates(_ptrs);
            int err;
            fixed (byte* w = ws)
                err = ((LoadWorkspaceFn)Marshal.GetDelegateForFunctionPointer((IntPtr)sdyalog->telsalin->LoadWorkspace, typeof(LoadWorkspaceFn)))(w, ws.Length, wsid, wsdebug);
            idx_class = (err == 0) ? ((ClassIndexFn)Marshal.GetDelegateForFunctionPointer((IntPtr)sdyalog->objects->ClassIndex, typeof(ClassIndexFn)))(n) : 0;
        }
        finally {
            Marshal.FreeHGlobal((IntPtr)file);
            Marshal.FreeHGlobal((IntPtr)var);
            Marshal.FreeHGlobal((IntPtr)path);
            Marshal.FreeHGlobal((IntPtr)wsid);
            Marshal.FreeHGlobal((IntPtr)n);
        }
        AppDomain.CurrentDomain.DomainUnload += unload_domain;
        AppDomain.CurrentDomain.ProcessExit += unload_process;
        return idx_class;
    }
}
