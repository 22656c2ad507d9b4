/*
 * Bridges a native host and .NET in both directions. ToTelsalinDelegates holds the entry points
 * the host calls; most turn opaque void* handles back into saved objects or types and forward to
 * Module1. ToTelsalin lets managed code call back into the host through Module1's Sync routines.
 * Objects cross the boundary only as handles: Module1.SaveObject issues one, GetSavedObject
 * resolves it, and DupSavedObject and DeleteSavedObject copy and release it. sTelsalinInterfaces
 * carries the native interface pointers that most entry points receive. ByRef carries by-reference
 * arguments, MetadataReader reports an assembly's public types to the host, and the remaining
 * classes are exceptions and attributes.
 */
using Microsoft.VisualC;
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using TelsalinNet;

/// <summary>
/// A block of native interface pointers that is passed by pointer through the bridge and is never
/// owned or freed by the managed code shown here.
/// </summary>
[MiscellaneousBits(1)]
public struct sTelsalinInterfaces
{
    /// <summary>
    /// Native pointer to the ITelsalin interface; managed code only passes it along and never
    /// dereferences it itself.
    /// </summary>
    public unsafe ITelsalin* telsalin;

    /// <summary>
    /// Object services; MetadataReader.ReadAssembly reads its AddType function pointer to report
    /// each type.
    /// </summary>
    public unsafe ITelsalinObjects* objects;

    /// <summary>
    /// Native memory-manager interface, carried along with the other pointers so callees can reach
    /// it.
    /// </summary>
    public unsafe ITelsalinMemoryManager* memory;

    /// <summary>
    /// Native ITelsalinTranslate interface, handed on unchanged to the Module1 routines that
    /// receive this block.
    /// </summary>
    public unsafe ITelsalinTranslate* trans;

    /// <summary>
    /// Native ITelsalinSync interface, passed on unchanged with the rest of the block.
    /// </summary>
    public unsafe ITelsalinSync* sync;

    /// <summary>
    /// Pointer to a Win32 critical section shared with the native side; the struct holds it but
    /// doesn't own it.
    /// </summary>
    public unsafe _RTL_CRITICAL_SECTION* semap;
}

public partial class ToTelsalinDelegates : MarshalByRefObject
{
    /// <summary>
    /// One Delegate slot per bridge entry point, named after the matching method of the enclosing
    /// class; default(delegates_DotNetFns) leaves every slot null.
    /// </summary>
    [MiscellaneousBits(1)]
    public struct delegates_DotNetFns
    {
        public Delegate Load;
        public Delegate CallMethod;
        public Delegate NameIsEvent;
        public Delegate GetTypeFlags;
        public Delegate GetTypeBuilder;
        public Delegate IsMember;
        public Delegate IsInterfaceMethod;
        public Delegate Destroy;
        public Delegate GetDesc;
        public Delegate GetProperty;
        public Delegate SetProperty;
        public Delegate SetEventHandler;
        public Delegate GetField;
        public Delegate SetField;
        public Delegate IsType;
        public Delegate IsNamespace;
        public Delegate IsTypeOrNamespace;
        public Delegate NewWorkspace;
        public Delegate NewNamespace;
        public Delegate EmitFunction;
        public Delegate EmitField;
        public Delegate EmitEvent;
        public Delegate RaiseEvent;
        public Delegate GetEventArgs;
        public Delegate FinalizeNamespace;
        public Delegate FinalizeWorkspace;
        public Delegate CreateTelsalinException;
        public Delegate CreateException;
        public Delegate CallBaseConstructor;
        public Delegate BridgeStop;
        public Delegate LoadAssembly;
        public Delegate LoadAssemblies;
        public Delegate Cast;
        public Delegate Compact;
        public Delegate ListAllMetaData;
        public Delegate InstallMetaDataForType;
        public Delegate InUse;
        public Delegate DisplayException;
        public Delegate Equality;
        public Delegate GetTypeOf;
        public Delegate ReadUnicodeFile;
        public Delegate DupHandle;
        public Delegate _Sync;
        public Delegate _ToString;
        public Delegate InSysError;
        public Delegate Break;
        public Delegate GetConstructors;
        public Delegate SortRefArray;
        public Delegate EmitDestroy;
        public Delegate EnumeratorCreate;
        public Delegate EnumeratorGetNext;
        public Delegate EnumeratorGetAll;
        public Delegate RunOperator;
        public Delegate RunmOperator;
        public Delegate GetBaseImplementation;
        public Delegate ClearAppDomain;
        public Delegate GetNthStackSection;
        public Delegate delObjectToPock;
        public Delegate FindMethodMatch;
        public Delegate FindPropMatch;
        public Delegate delPockToType;
        public Delegate CreateNetThread;
        public Delegate AbortNetThread;
        public Delegate SetThunks;
        public Delegate ExitApplication;
        public Delegate RemoveAllEvents;

        public Delegate GetControlHandle;

        public Delegate GetMembers;

        public Delegate GetDefaultProperty;

        public Delegate SetDefaultProperty;

        public Delegate FindNetDefaultProp;

        public Delegate GetMyType;

        public Delegate GetClassTree;

        public Delegate GetMemberFlags;

        public Delegate FindOverrideTargets;

        public Delegate CheckThreadAbort;

        public Delegate SetUnicodeTable;

        public Delegate ClassImplementsMember;


    }

    /// <summary>
    /// Delegate table, reset to all-null slots by each constructor.
    /// </summary>
    public delegates_DotNetFns Fns;

    /// <summary>
    /// Opaque value passed to Module1's Sync calls from ToTelsalin; the int constructor sets it
    /// directly, the others start at 0.
    /// </summary>
    public int thunks;

    /// <summary>
    /// Latch for LoadAssemblies: once set to 1, later load failures are no longer displayed.
    /// </summary>
    public int failed;

    /// <summary>
    /// Stays null under the two non-pointer constructors.
    /// </summary>
    public unsafe sTelsalinInterfaces* _sdyalog;

    /// <summary>
    /// Plain accessor; ToTelsalin reads it on every Call, field access and domain unload.
    /// </summary>
    public int GetThunks()
    {
        return thunks;
    }

    /// <summary>
    /// Registers this instance with the saved-object table before returning thunks, so the table
    /// holds a reference to it; the handle SaveObject returns is discarded.
    /// </summary>
    public unsafe int GetThunksAndStick()
    {
        Module1.SaveObject(this);
        return GetThunks();
    }

    /// <summary>
    /// All-default state: no interface pointer, no thunks, no recorded failure.
    /// </summary>
    public unsafe ToTelsalinDelegates()
    {
        Fns = default(delegates_DotNetFns);
        failed = 0;
        _sdyalog = null;
        thunks = 0;
    }

    /// <summary>
    /// Like the default constructor, but stores ptrs as the thunk value; ToTelsalin(int, int, int,
    /// int) builds its delegates this way.
    /// </summary>
    public unsafe ToTelsalinDelegates(int ptrs)
    {
        Fns = default(delegates_DotNetFns);
        failed = 0;
        _sdyalog = null;
        thunks = ptrs;
    }

    /// <summary>
    /// Unlike the other constructors, this one doesn't reset failed, _sdyalog or thunks itself; it
    /// only clears Fns and hands the pointer to SetThunks.
    /// </summary>
    public unsafe ToTelsalinDelegates(sTelsalinInterfaces* sdyalog)
    {
        Fns = default(delegates_DotNetFns);
        SetThunks(sdyalog);
    }

    /// <summary>
    /// Thin forwarder; like most members below, it passes its arguments straight to the matching
    /// Module1 routine and returns that routine's result.
    /// </summary>
    public unsafe int CallBaseConstructor(sTelsalinInterfaces* sdyalog, void* handle, void* type, Pocket** args)
    {
        return Module1._CallBaseConstructor(sdyalog, handle, type, args);
    }

    /// <summary>
    /// The interface block is accepted for signature uniformity but not forwarded.
    /// </summary>
    public unsafe void* GetConstructors(sTelsalinInterfaces* sdyalog, void* type, int* flags)
    {
        return Module1._GetConstructors(type, flags);
    }

    /// <summary>
    /// The trailing null is the last argument Module1._Load accepts; the host-facing signature has
    /// no way to supply it.
    /// </summary>
    public unsafe void* Load(sTelsalinInterfaces* sdyalog, void* ass, sbyte* name, void* type, LOCALP* Args)
    {
        return Module1._Load(sdyalog, ass, name, type, Args, null);
    }

    /// <summary>
    /// baseref is forwarded unchanged; the extra trailing argument is always null from this entry
    /// point.
    /// </summary>
    public unsafe int CallMethod(sTelsalinInterfaces* sdyalog, void* handle, void* methods, LOCALP* args, int baseref)
    {
        return Module1._CallMethod(sdyalog, handle, methods, args, baseref, null);
    }

    public unsafe int GetProperty(sTelsalinInterfaces* sdyalog, void* handle, void* method, LOCALP* args)
    {
        return Module1._GetProperty(sdyalog, handle, method, args, null);
    }

    /// <summary>
    /// indexable is passed last, after the null that the other property and field forwarders also
    /// supply.
    /// </summary>
    public unsafe int SetProperty(sTelsalinInterfaces* sdyalog, void* handle, void* method, LOCALP* args, int indexable)
    {
        return Module1._SetProperty(sdyalog, handle, method, args, null, indexable);
    }

    public unsafe int GetField(sTelsalinInterfaces* sdyalog, void* handle, void* method, LOCALP* args)
    {
        return Module1._GetField(sdyalog, handle, method, args, null);
    }

    public unsafe int SetField(sTelsalinInterfaces* sdyalog, void* handle, void* method, LOCALP* args)
    {
        return Module1._SetField(sdyalog, handle, method, args, null);
    }

    /// <summary>
    /// Returns 0 without installing anything when handle doesn't resolve to a saved object; events
    /// resolves to a Hashtable or to null if the saved object has another type.
    /// </summary>
    public unsafe int SetEventHandler(sTelsalinInterfaces* sdyalog, void* handle, int idx, void* events, int inst, int cls, sbyte* name, sbyte* fn)
    {
        object savedObject = Module1.GetSavedObject(handle);
        if (savedObject != null)
        {
            Type type = savedObject.GetType();
            Hashtable map = Module1.GetSavedObject(events) as Hashtable;
            // The handler is looked up on the object's runtime type, not on a type supplied by the
            // caller.
            return Module1._SetEventHandler(sdyalog, type, savedObject, idx, map, inst, cls, name, fn);
        }
        return 0;
    }

    /// <summary>
    /// GetSavedType picks the type from the object and/or the type handle; 0 means no type could be
    /// resolved, and the member isn't looked up.
    /// </summary>
    public unsafe int IsMember(sTelsalinInterfaces* sdyalog, void* handle, void* type, sbyte* name, int* fnsyn, void** list, int flags)
    {
        object savedObject = Module1.GetSavedObject(handle);
        Type savedType = Module1.GetSavedType(savedObject, type);
        if (savedType == null)
        {
            return 0;
        }
        return Module1._IsMember(savedType, savedObject, name, fnsyn, list, flags);
    }

    /// <summary>
    /// Bit flags for a public method found by name on the saved Type: 1 = found, 2 = takes
    /// parameters, 4 = returns a non-void value. A method (string s) returning int gives 1|2|4 = 7,
    /// a parameterless void method gives 1, and no match gives 0.
    /// </summary>
    public unsafe int IsInterfaceMethod(sTelsalinInterfaces* sdyalog, void* type, sbyte* name)
    {
        object savedObject = Module1.GetSavedObject(type);
        int num = 0;
        string memberName = new string(name);
        // type must resolve to a Type, since the saved object is cast directly.
        if (((Type)savedObject).GetMethod(memberName) is MethodInfo methodInfo)
        {
            Type returnType = methodInfo.ReturnType;
            // Bit 0 is always set here because a method was found; bit 1 is added only when the
            // parameter list isn't empty.
            num = ((methodInfo.GetParameters().Length != 0) ? 2 : 0) | 1;
            // The non-void test is shifted into bit 2, so it can't collide with the two bits
            // above.
            num |= (((returnType != null && !Utils.IsVoid(returnType)) ? 1 : 0) << 2);
        }
        return num;
    }

    /// <summary>
    /// 0 when the handle doesn't resolve; otherwise the event test runs on the type GetSavedType
    /// picks.
    /// </summary>
    public unsafe int NameIsEvent(sTelsalinInterfaces* sdyalog, void* handle, void* type, sbyte* name)
    {
        object savedObject = Module1.GetSavedObject(handle);
        if (savedObject != null)
        {
            Type savedType = Module1.GetSavedType(savedObject, type);
            return Module1._IsEvent(savedType, name);
        }
        return 0;
    }

    /// <summary>
    /// 1 for an interface and 2 for a sealed type, OR-ed together, so the result is 0 to 3; 0 also
    /// covers a handle that maps to null.
    /// </summary>
    public unsafe uint GetTypeFlags(sTelsalinInterfaces* sdyalog, void* handle)
    {
        uint num = 0u;
        // A direct cast: a handle saved for a non-Type object throws InvalidCastException rather
        // than giving 0.
        Type type = (Type)Module1.GetSavedObject(handle);
        if (type != null)
        {
            if (type.IsInterface)
            {
                num = 1u;
            }
            if (type.IsSealed)
            {
                num |= 2u;
            }
        }
        return num;
    }

    /// <summary>
    /// The TypeBuilder returned by _GetTypeBuilder is registered as a new saved object, and the
    /// caller receives its handle.
    /// </summary>
    public unsafe void* GetTypeBuilder(sTelsalinInterfaces* sdyalog, void* handle)
    {
        return Module1.SaveObject(Module1._GetTypeBuilder(handle));
    }

    public unsafe int Destroy(void* handle, int dispose)
    {
        return Module1._Destroy(handle, dispose);
    }

    public unsafe int GetDesc(sTelsalinInterfaces* sdyalog, void* handle, void* type, sbyte* cp, int len, int full)
    {
        return Module1._GetDesc(handle, type, cp, len, full);
    }

    /// <summary>
    /// Returns 1 when cp names a type in ass and 0 otherwise; the new type handle is written only
    /// when both the out pointer and the type are non-null.
    /// </summary>
    public unsafe int IsType(sTelsalinInterfaces* sdyalog, void* ass, sbyte* cp, void** handle)
    {
        Type type = Module1._IsType(ass, cp);
        if (handle != null && type != null)
        {
            *(int*)handle = (int)Module1.SaveObject(type);
        }
        // Type's == operator is used, so a null type gives 0.
        return (!(type == null)) ? 1 : 0;
    }

    public unsafe int _ToString(sTelsalinInterfaces* sdyalog, void* handle, void* type, LOCALP* lp)
    {
        return Module1.__ToString(sdyalog, handle, type, lp);
    }

    /// <summary>
    /// Tries Type.GetType first (the calling assembly and the core library for unqualified names),
    /// then Module1's search of the current domain; returns null when both fail, otherwise a fresh
    /// handle.
    /// </summary>
    public unsafe void* GetTypeOf(sTelsalinInterfaces* sdyalog, void* ass, sbyte* cp)
    {
        Type type = Type.GetType(new string(cp));
        if (type == null)
        {
            type = Module1.GetTypeFromCurrentDomain(new string(cp));
            if (type == null)
            {
                return null;
            }
        }
        return Module1.SaveObject(type);
    }

    public unsafe void* CreateTelsalinException(sTelsalinInterfaces* sdyalog, int error, byte* msg, byte* stack, byte* source)
    {
        return Module1._CreateTelsalinException(error, msg, stack, source);
    }

    public unsafe void* CreateException(sTelsalinInterfaces* sdyalog, LOCALP* lp)
    {
        return Module1._CreateException(lp);
    }

    /// <summary>
    /// Always reports success once Module1._BridgeStop has returned.
    /// </summary>
    public unsafe int BridgeStop(sTelsalinInterfaces* sdyalog)
    {
        Module1._BridgeStop();
        return 1;
    }

    public unsafe int LoadAssembly(sTelsalinInterfaces* sdyalog, sbyte* file, int win_read)
    {
        return Module1._LoadAssembly(sdyalog, file, win_read);
    }

    /// <summary>
    /// Returns null both when nothing loads and when an exception is thrown; only the first
    /// exception per instance is shown to the user, and later ones are swallowed silently.
    /// </summary>
    public unsafe void* LoadAssemblies(sTelsalinInterfaces* sdyalog, void* domain, void* ass, sbyte* names)
    {
        void* result = null;
        try
        {
            result = Module1._LoadAssemblies(sdyalog, domain, ass, names);
        }
        catch (Exception exception)
        {
            // Checked before displaying, so a batch of failing loads produces one message rather
            // than many.
            if (failed == 0)
            {
                Module1._DisplayException(sdyalog, exception, 0);
                failed = 1;
            }
        }
        return result;
    }

    public unsafe void* Cast(sTelsalinInterfaces* sdyalog, int code, void* type, void* handle, LOCALP* args)
    {
        return Module1._Cast(sdyalog, code, type, handle, args);
    }

    /// <summary>
    /// A handle that doesn't resolve to an Exception reaches _DisplayException as null.
    /// </summary>
    public unsafe int DisplayException(sTelsalinInterfaces* sdyalog, void* handle, int debug)
    {
        Module1._DisplayException(sdyalog, Module1.GetSavedObject(handle) as Exception, debug);
        return 1;
    }

    public unsafe int IsNamespace(sTelsalinInterfaces* sdyalog, void* ass, sbyte* name)
    {
        return Module1._IsNamespace(sdyalog, ass, name);
    }

    /// <summary>
    /// The native list string is copied to a managed string before the check.
    /// </summary>
    public unsafe int IsTypeOrNamespace(sTelsalinInterfaces* sdyalog, sbyte* list)
    {
        return Module1._IsTypeOrNamespace(new string(list));
    }

    public unsafe int Compact(sTelsalinInterfaces* sdyalog)
    {
        return Module1._Compact();
    }

    public unsafe int ListAllMetaData(sTelsalinInterfaces* sdyalog)
    {
        return Module1._ListAllMetaData(sdyalog);
    }

    public unsafe int InstallMetaDataForType(sTelsalinInterfaces* sdyalog, sbyte* type)
    {
        return Module1._InstallMetaDataForType(sdyalog, new string(type));
    }

    /// <summary>
    /// Compares the objects behind two handles; the result comes from Module1._Equality unchanged.
    /// </summary>
    public unsafe int Equality(sTelsalinInterfaces* sdyalog, void* id1, void* id2)
    {
        return Module1._Equality(id1, id2);
    }

    /// <summary>
    /// bytes_to_read is passed unchanged; the result is a native Pocket pointer built by Module1.
    /// </summary>
    public unsafe Pocket* ReadUnicodeFile(sTelsalinInterfaces* sdyalog, sbyte* file, int bytes_to_read)
    {
        return Module1._ReadUnicodeFile(sdyalog, new string(file), bytes_to_read);
    }

    /// <summary>
    /// Returns a new handle for the same saved object, so the two handles can be released
    /// independently.
    /// </summary>
    public unsafe void* DupHandle(sTelsalinInterfaces* sdyalog, void* handle)
    {
        return Module1.DupSavedObject(handle);
    }

    /// <summary>
    /// code and err are not passed on; the call only triggers Module1._InSysError and reports 1.
    /// </summary>
    public unsafe int InSysError(sTelsalinInterfaces* sdyalog, int code, int err)
    {
        Module1._InSysError();
        return 1;
    }

    /// <summary>
    /// Stops in an attached debugger; the message is converted but not used.
    /// </summary>
    public unsafe int Break(sTelsalinInterfaces* sdyalog, sbyte* str)
    {
        new string(str);
        Debugger.Break();
        return 1;
    }

    public unsafe int SortRefArray(sTelsalinInterfaces* sdyalog, void** handles, int len, int up)
    {
        return Module1._SortRefArray(sdyalog, handles, len, up);
    }

    /// <summary>
    /// Nonzero when the handle is still allocated in the saved-object table.
    /// </summary>
    public unsafe int InUse(void* handle)
    {
        return (int)Module1.IsAllocated(handle);
    }

    /// <summary>
    /// Every argument except the interface block goes straight to Module1._NewWorkspace, whose
    /// opaque result becomes the workspace handle.
    /// </summary>
    public unsafe void* NewWorkspace(sTelsalinInterfaces* sdyalog, sbyte* name, sbyte* wsid, sbyte* file, int flags, int ptrs, int isolation)
    {
        return Module1._NewWorkspace(sdyalog, name, wsid, file, flags, ptrs, isolation);
    }

    /// <summary>
    /// ws and ns are the workspace and namespace handles from NewWorkspace and NewNamespace.
    /// </summary>
    public unsafe int EmitFunction(sTelsalinInterfaces* sdyalog, void* ws, void* ns, LOCALP* Fn)
    {
        return Module1._EmitFunction(ws, ns, Fn);
    }

    public unsafe int EmitField(sTelsalinInterfaces* sdyalog, void* ws, void* ns, LOCALP* fld, uint flags)
    {
        return Module1._EmitField(ws, ns, fld, flags);
    }

    public unsafe int EmitEvent(sTelsalinInterfaces* sdyalog, void* ws, void* ns, LOCALP* @event)
    {
        return Module1._EmitEvent(ws, ns, @event);
    }

    public unsafe int RaiseEvent(sTelsalinInterfaces* sdyalog, void* handle, sbyte* name, LOCALP* args)
    {
        return Module1._RaiseEvent(sdyalog, handle, name, args);
    }

    public unsafe int GetEventArgs(sTelsalinInterfaces* sdyalog, void* handle, sbyte* name, LOCALP* args, void** iargs, void** imethod)
    {
        return Module1._GetEventArgs(sdyalog, handle, name, args, iargs, imethod);
    }

    /// <summary>
    /// Builds one class of a workspace; the returned handle later goes to FinalizeNamespace and is
    /// released through EmitDestroy.
    /// </summary>
    public unsafe void* NewNamespace(sTelsalinInterfaces* sdyalog, void* hWS, void* hNS, LOCALP* Class, int id, sbyte* name, sbyte* @base, sbyte* ints, sbyte* file, void* asms, int dbg)
    {
        return Module1._NewNamespace(hWS, hNS, Class, id, name, @base, ints, file, asms, dbg);
    }

    /// <summary>
    /// Completes the workspace started by NewWorkspace; name, resource and wsid are passed through
    /// as native strings.
    /// </summary>
    public unsafe void* FinalizeWorkspace(sTelsalinInterfaces* sdyalog, void* hEmit, sbyte* name, sbyte* resource, sbyte* wsid)
    {
        return Module1._FinalizeWorkspace(hEmit, name, resource, wsid);
    }

    public unsafe int FinalizeNamespace(sTelsalinInterfaces* sdyalog, void* hEmit)
    {
        return Module1._FinalizeNamespace(hEmit);
    }

    /// <summary>
    /// Releases an emit handle by deleting its saved-object entry, with no other cleanup here.
    /// </summary>
    public unsafe void EmitDestroy(sTelsalinInterfaces* sdyalog, void* hEmit)
    {
        Module1.DeleteSavedObject(hEmit);
    }

    /// <summary>
    /// Returns a handle for an enumerator over the object behind handle, for use with the two calls
    /// below.
    /// </summary>
    public unsafe void* EnumeratorCreate(sTelsalinInterfaces* sdyalog, void* handle)
    {
        return Module1._EnumeratorCreate(handle);
    }

    public unsafe int EnumeratorGetNext(sTelsalinInterfaces* sdyalog, void* handle, LOCALP* lp)
    {
        return Module1._EnumeratorGetNext(sdyalog, handle, lp);
    }

    public unsafe int EnumeratorGetAll(sTelsalinInterfaces* sdyalog, void* handle, LOCALP* lp)
    {
        return Module1._EnumeratorGetAll(sdyalog, handle, lp);
    }

    /// <summary>
    /// Reports 0 without touching s or the interface block.
    /// </summary>
    public unsafe int _Sync(sTelsalinInterfaces* sdyalog, void* s)
    {
        return 0;
    }

    public unsafe void* GetBaseImplementation(sTelsalinInterfaces* sdyalog, void* handle, void* type)
    {
        return Module1._GetBaseImplementation(sdyalog, handle, type);
    }

    /// <summary>
    /// Always reports 1 after Module1._EmitClearAppDomain returns.
    /// </summary>
    public unsafe int ClearAppDomain(sTelsalinInterfaces* sdyalog)
    {
        Module1._EmitClearAppDomain();
        return 1;
    }

    public unsafe Pocket* GetNthStackSection(sTelsalinInterfaces* sdyalog, int n)
    {
        return Module1._GetNthStackSection(sdyalog, n);
    }

    /// <summary>
    /// Converts first and deletes afterwards, so the object is still reachable while ObjectToPock
    /// reads it; a nonzero destroy releases the handle as well.
    /// </summary>
    public unsafe Pocket* delObjectToPock(sTelsalinInterfaces* sdyalog, void* handle, int destroy)
    {
        Pocket* result = Module1.ObjectToPock(sdyalog, Module1.GetSavedObject(handle));
        if (destroy != 0)
        {
            Module1.DeleteSavedObject(handle);
        }
        return result;
    }

    /// <summary>
    /// Method overload matching is done entirely by Module1; this only forwards the request block.
    /// </summary>
    public unsafe int FindMethodMatch(sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl)
    {
        return Module1._FindMethodMatch(sdyalog, from_apl);
    }

    public unsafe int FindPropMatch(sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl)
    {
        return Module1._FindPropMatch(sdyalog, from_apl);
    }

    public unsafe int CreateNetThread(sTelsalinInterfaces* sdyalog, void* map)
    {
        return Module1._CreateNetThread(sdyalog, map);
    }

    public unsafe int AbortNetThread(void* map)
    {
        return Module1._AbortNetThread(map);
    }

    /// <summary>
    /// Environment.Exit ends the process with code n, so the return statement is not reached.
    /// </summary>
    public unsafe int ExitApplication(sTelsalinInterfaces* sdyalog, int n)
    {
        Environment.Exit(n);
        return 0;
    }

    /// <summary>
    /// The object and its event map are resolved separately; either can be null if its handle
    /// doesn't resolve.
    /// </summary>
    public unsafe int RemoveAllEvents(sTelsalinInterfaces* sdyalog, void* handle, void* events)
    {
        object savedObject = Module1.GetSavedObject(handle);
        Hashtable events2 = Module1.GetSavedObject(events) as Hashtable;
        Module1._RemoveAllEvents(savedObject, events2);
        return 1;
    }

    /// <summary>
    /// Returns the native window handle Module1 reports for the saved object, converted to a raw
    /// pointer.
    /// </summary>
    public unsafe void* GetControlHandle(sTelsalinInterfaces* sdyalog, void* handle)
    {
        object savedObject = Module1.GetSavedObject(handle);
        return (void*)Module1.WinFormsGetControlHandle(savedObject);
    }

    /// <summary>
    /// Static public members are always included, and NonPublic widens this to private ones.
    /// Instance members are added for a live object, or when the sign bit of classes is set:
    /// int.MinValue | 3 with no object still lists instance members.
    /// </summary>
    public unsafe Pocket* GetMembers(sTelsalinInterfaces* sdyalog, void* handle, void* type, int classes, int NonPublic)
    {
        object savedObject = Module1.GetSavedObject(handle);
        Type savedType = Module1.GetSavedType(savedObject, type);
        if (savedType == null)
        {
            return null;
        }
        BindingFlags bindingFlags = BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy;
        if (NonPublic != 0)
        {
            bindingFlags = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.FlattenHierarchy;
        }
        // int.MinValue has only the top bit set, so this tests bit 31 of classes.
        if (savedObject != null || (classes & int.MinValue) != 0)
        {
            bindingFlags |= BindingFlags.Instance;
        }
        return Module1._GetMembers(sdyalog, savedType, classes, bindingFlags);
    }

    /// <summary>
    /// Always returns 0; the outcome is written through lp by Module1.
    /// </summary>
    public unsafe int GetDefaultProperty(sTelsalinInterfaces* sdyalog, void* handle, void* type, LOCALP* lp)
    {
        object savedObject = Module1.GetSavedObject(handle);
        Type savedType = Module1.GetSavedType(savedObject, type);
        Module1._GetDefaultProperty(sdyalog, savedObject, savedType, lp);
        return 0;
    }

    /// <summary>
    /// Mirrors GetDefaultProperty, reading the value to store from lp; always returns 0.
    /// </summary>
    public unsafe int SetDefaultProperty(sTelsalinInterfaces* sdyalog, void* handle, void* type, LOCALP* lp)
    {
        object savedObject = Module1.GetSavedObject(handle);
        Type savedType = Module1.GetSavedType(savedObject, type);
        Module1._SetDefaultProperty(sdyalog, savedObject, savedType, lp);
        return 0;
    }

    /// <summary>
    /// The object is resolved only to help GetSavedType choose a type; the property search itself
    /// runs on that type.
    /// </summary>
    public unsafe void* FindNetDefaultProp(sTelsalinInterfaces* sdyalog, void* handle, void* type, uint* fnsyn)
    {
        Type savedType = Module1.GetSavedType(Module1.GetSavedObject(handle), type);
        return Module1._FindNetDefaultProp(sdyalog, savedType, fnsyn);
    }

    public unsafe void* GetMyType(sTelsalinInterfaces* sdyalog, void* ptype, void* ass, Pocket* nsr)
    {
        return Module1._GetMyType(sdyalog, ptype, ass, nsr);
    }

    /// <summary>
    /// Forwards to Module1, which writes the tree into rslt.
    /// </summary>
    public unsafe int GetClassTree(sTelsalinInterfaces* sdyalog, void* handle, void* type, LOCALP* rslt)
    {
        return Module1._GetClassTree(sdyalog, handle, type, rslt);
    }

    /// <summary>
    /// name is a byte buffer with an explicit length, not a null-terminated string.
    /// </summary>
    public unsafe uint GetMemberFlags(sTelsalinInterfaces* sdyalog, void* handle, byte* name, uint len)
    {
        return Module1._GetMemberFlags(handle, name, len);
    }

    /// <summary>
    /// Returns Module1's count or flag word unchanged.
    /// </summary>
    public unsafe uint FindOverrideTargets(sTelsalinInterfaces* sdyalog, void* type, void* asms, LOCALP* Fn)
    {
        return Module1._FindOverrideTargets(sdyalog, type, asms, Fn);
    }

    public void CheckThreadAbort()
    {
    }
    /// <summary>
    /// Copies exactly 256 entries from u, so the native table must hold at least that many; each
    /// ushort becomes the char with the same code.
    /// </summary>
    public unsafe void SetUnicodeTable(ushort* u)
    {
        char[] array = new char[256];
        array.Initialize();
        for (int i = 0; i < 256; i++)
        {
            array[i] = (char)u[i];
        }
        AV.SetUnicodeTable(array);
    }

    /// <summary>
    /// Marshalled as a one-byte boolean; any nonzero result from Module1 becomes true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool ClassImplementsMember(sTelsalinInterfaces* sdyalog, void* cType, void* iType, byte* name, uint n_len)
    {
        return (uint)Module1._ClassImplementsMember(cType, iType, (sbyte*)name, n_len) != 0;
    }

}

namespace Telsalin
{
    /// <summary>
    /// Wraps an argument passed by reference; _original keeps the first value, _value the latest,
    /// and _type is fixed from the first value's type.
    /// </summary>
    public class ByRef
    {
        private object _original;
        private object _value;
        private uint _flags;
        private Type _type;

        /// <summary>
        /// A by-reference argument holding value, whose type the results written to it take.
        /// </summary>
        public ByRef(object value)
        {
            _original = value;
            _value = value;
            _type = value.GetType();
        }

        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                // When flag bit 4 is set, the elements of the incoming array are copied into the
                // original array in place, and any type or index failure becomes ByRefException.
                if ((_flags & 4u) != 0)
                {
                    Type type = (_original != null) ? _original.GetType() : null;
                    Type type2 = ((value != null) ? value.GetType() : null);
                    // Both the original and the new value must be non-null before elements can be
                    // copied.
                    if (type == null || type2 == null)
                    {
                        throw new ByRefException();
                    }
                    Array array = _original as Array;
                    Array array2 = value as Array;
                    try
                    {
                        for (int i = 0; i < array2.Length; i++)
                        {
                            array.SetValue(array2.GetValue(i), i);
                        }
                    }
                    catch (Exception)
                    {
                        throw new ByRefException();
                    }
                }
                // Value-type targets are coerced with Convert.ChangeType: for an int ByRef, 2.6
                // becomes 3 and 2.5 becomes 2 (to even); text such as "x" fails and is rethrown as
                // ByRefException.
                if (_type.IsValueType)
                {
                    try
                    {
                        _value = System.Convert.ChangeType(value, _type);
                    }
                    catch (Exception)
                    {
                        throw new ByRefException();
                    }
                    return;
                }
                // Reference-type values are stored as given, with no type check.
                _value = value;
            }
        }

        /// <summary>
        /// Gives null rather than throwing when obj isn't a ByRef.
        /// </summary>
        public static ByRef Convert(object obj)
        {
            return obj as ByRef;
        }

        public unsafe void SetValue(sTelsalinInterfaces* sdyalog, LOCALP* lp)
        {
            // The LOCALP's pocket is passed whole (-1), and _type steers the conversion toward the
            // declared type.
            Value = Module1.PockToType(sdyalog, lp->lp, -1, _type);
        }

        /// <summary>
        /// An array gives one entry per element and a scalar gives a one-element vector; elements
        /// that aren't strings become null, so [5, "a"] gives [null, "a"].
        /// </summary>
        public static string[] ToStringVector(object obj)
        {
            string[] array = null;
            try
            {
                if (Utils.ObjectIsArray(obj))
                {
                    Array array2 = obj as Array;
                    array = new string[array2.Length];
                    for (int i = 0; i < array2.Length; i++)
                    {
                        array[i] = array2.GetValue(i) as string;
                    }
                }
                else
                {
                    array = new string[1];
                    array[0] = obj as string;
                }
            }
            catch (Exception)
            {
                throw new ByRefException();
            }
            return array;
        }
    }
}

/// <summary>
/// The message is read from a null-terminated native string in the system ANSI code page.
/// </summary>
internal class TelsalinErrorException : Exception
{
    public unsafe TelsalinErrorException(sbyte* msg)
        : base(new string(msg))
    {
    }
}

/// <summary>
/// Keeps the interface block given at construction; ReadAssembly dereferences it to reach AddType.
/// </summary>
internal class MetadataReader
{
    public unsafe sTelsalinInterfaces* sdyalog;

    public unsafe MetadataReader(sTelsalinInterfaces* _sdyalog)
    {
        sdyalog = _sdyalog;
    }

    // Under Mono a pointer made from a managed delegate gives that delegate back, so the stand-in
    // offers AddType through this same type.
    internal unsafe delegate void AddTypeFn(ushort* name, int nameLength, ushort* assembly, int assemblyLength);

    /// <summary>
    /// Tells the interpreter of each public type of the assembly (its full name and the assembly's
    /// name) through its AddType service, and gives their count; an assembly whose types can't be
    /// listed (one being built, say) gives 0.
    /// </summary>
    public unsafe int ReadAssembly(Assembly Ass)
    {
        Type[] types;
        try
        {
            types = Ass.GetExportedTypes();
        }
        catch (Exception)
        {
            return 0;
        }
        // The host's AddType function pointer is wrapped as a managed delegate once per assembly
        // rather than once per type.
        AddTypeFn add = (AddTypeFn)Marshal.GetDelegateForFunctionPointer((IntPtr)sdyalog->objects->AddType, typeof(AddTypeFn));
        string assembly = GetAssemblyName(Ass);
        // The assembly name stays pinned for the whole loop, and each type name is pinned only for
        // its own call; lengths are counts of UTF-16 chars with no terminator.
        fixed (char* a = assembly)
        {
            foreach (Type t in types)
            {
                fixed (char* n = t.FullName)
                {
                    add((ushort*)n, t.FullName.Length, (ushort*)a, assembly.Length);
                }
            }
        }
        return types.Length;
    }

    public string GetAssemblyName(Assembly Ass)
    {
        // The simple name is preferred; the full display string is used only if Name is null.
        AssemblyName name = Ass.GetName(copiedName: false);
        return name.Name ?? name.ToString();
    }
}

/// <summary>
/// Carries its own message plus the exception that caused it as InnerException.
/// </summary>
public class TelsalinInitFieldException : Exception
{
    public TelsalinInitFieldException(string msg, Exception e)
    : base(msg, e) { }
}

/// <summary>
/// Message converted from a null-terminated native ANSI string.
/// </summary>
public class TelsalinLoadException : Exception
{
    public unsafe TelsalinLoadException(sbyte* msg)
        : base(new string(msg))
    {
    }
}

/// <summary>
/// Same construction as TelsalinLoadException: the message comes from a null-terminated native ANSI
/// string.
/// </summary>
public class TelsalinCreateInstanceException : Exception
{
    public unsafe TelsalinCreateInstanceException(sbyte* msg)
        : base(new string(msg))
    {
    }
}

/// <summary>
/// Attaches a byte array to a program element; _ws exposes it unchanged.
/// </summary>
public class BinaryAttribute : Attribute
{
    public byte[] _ws;

    public BinaryAttribute(byte[] ws)
    {
        _ws = ws;
    }
}

/// <summary>
/// Carries a byte array under _bytes; nothing shown here decodes it.
/// </summary>
public class InitialFieldValue : Attribute
{
    public byte[] _bytes;

    public InitialFieldValue(byte[] bytes)
    {
        _bytes = bytes;
    }
}

/// <summary>
/// Creating an instance runs Module1.__crt_dll_initialize.
/// </summary>
public class CrtClass
{
    public CrtClass()
    {
        Module1.__crt_dll_initialize();
    }
}

/// <summary>
/// Records a file string on the element it marks.
/// </summary>
public class TelsalinSourceFileAttribute : Attribute
{
    public string file;

    public TelsalinSourceFileAttribute(string _file)
    {
        file = _file;
    }
}

/// <summary>
/// Records an integer debug value on the element it marks.
/// </summary>
public class TelsalinDebugAttribute : Attribute
{
    public int debug;

    public TelsalinDebugAttribute(int _debug)
    {
        debug = _debug;
    }
}

/// <summary>
/// Records an integer isolation value on the element it marks.
/// </summary>
public class TelsalinIsolationAttribute : Attribute
{
    public int isolation;

    public TelsalinIsolationAttribute(int _isolation)
    {
        isolation = _isolation;
    }
}

public partial class ToTelsalin
{
    /// <summary>
    /// Interface block used for every Sync call; the int constructor takes it from an integer
    /// address.
    /// </summary>
    protected unsafe sTelsalinInterfaces* sdyalog;
    protected unsafe sTelsalinInterfaces* my_sdyalog = default(sTelsalinInterfaces*);
    /// <summary>
    /// Default target for Call, and the class index passed with every Sync call.
    /// </summary>
    private int idx_class;
    private int debug;
        private ToTelsalinDelegates delegates;
    private string _AssemblyName;
    private int _isolation;
    private int _ptrs;
    private static CrtClass crt_init;

    /// <summary>
    /// Runs the CRT initialization once, before the first ToTelsalin instance or static member is
    /// used.
    /// </summary>
    static ToTelsalin()
    {
        crt_init = new CrtClass();
    }

    /// <summary>
    /// Sends the host the thunk value, the current domain's friendly name and the assembly name.
    /// </summary>
    public unsafe void unload_domain(object sender, EventArgs e)
    {
        // Both names are copied to unmanaged ANSI memory for the native call; each is freed after
        // the call returns.
        IntPtr intPtr = Marshal.StringToHGlobalAnsi(_AssemblyName);
        IntPtr s = Marshal.StringToHGlobalAnsi(AppDomain.CurrentDomain.FriendlyName);
        Module1.SyncUnloadDomain(sdyalog, delegates.GetThunks(), (sbyte*)s, (sbyte*)intPtr);
        Marshal.FreeHGlobal(intPtr);
        Marshal.FreeHGlobal(s);
    }

    public unsafe void unload_process(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Copies s_src to s_dst, opens a handle on the copy, loads the copy as a library, then closes
    /// that handle; the result is the module handle, or null if loading failed.
    /// </summary>
    public unsafe static HINSTANCE__* MakeTempCopy(string s_src, string s_dst)
        {
            IntPtr intPtr = Marshal.StringToHGlobalAnsi(s_dst);
            sbyte* fNameObject = (sbyte*)(void*)intPtr;
            IntPtr intPtr2 = Marshal.StringToHGlobalAnsi(s_src);
            sbyte* fNameNoSkipObject = (sbyte*)(void*)intPtr2;
            // The copy is made before anything opens or loads s_dst, since all later steps use the
            // destination path.
            Module1.CopyFileA(fNameNoSkipObject, fNameObject, 0);
            void* hObject = Module1.CreateFileA(fNameObject, 256u, 1u, null, 3u, 67108864u, null);
            HINSTANCE__* result = Module1.LoadLibraryA(fNameObject);
            // The file handle is closed only after LoadLibraryA has the module mapped.
            Module1.CloseHandle(hObject);
            IntPtr ptr = default(IntPtr);
            ptr = new IntPtr(fNameObject);
            Marshal.FreeHGlobal(ptr);
            IntPtr ptr2 = default(IntPtr);
            ptr2 = new IntPtr(fNameNoSkipObject);
            Marshal.FreeHGlobal(ptr2);
            return result;
        }

        /// <summary>
        /// Deletes each file in path (top level only) whose name matches "*_ad_*telsalin110*", one
        /// native DeleteFileA call per file, freeing each ANSI name afterwards.
        /// </summary>
        public unsafe static void DeleteOld(string path)
    {
        string[] files = Directory.GetFiles(path, "*_ad_*telsalin110*");
        for (int i = 0; i < files.Length; i = checked(i + 1))
        {
            IntPtr intPtr = Marshal.StringToHGlobalAnsi(files[i]);
            sbyte* nameObject = (sbyte*)(void*)intPtr;
            Module1.DeleteFileA(nameObject);
            IntPtr ptr = default(IntPtr);
            ptr = new IntPtr(nameObject);
            Marshal.FreeHGlobal(ptr);
        }
    }


    /// <summary>
    /// sd is read as the address of an interface block, and ptrs becomes the thunk value of a fresh
    /// ToTelsalinDelegates.
    /// </summary>
    public unsafe ToTelsalin(int sd, int ptrs, int _idx_class, int dbg)
    {
        idx_class = _idx_class;
        _ptrs = ptrs;
        debug = dbg;
        sdyalog = (sTelsalinInterfaces*)sd;
        delegates = new ToTelsalinDelegates(ptrs);
    }

    public ToTelsalin(System.Reflection.Assembly ass, string name, int dbg, Type t, string cctor, string init)
    {
        // Nonzero from _ToTelsalin allows the setup calls: init runs before cctor, each without
        // arguments against idx_class, and either is skipped when null.
        if (_ToTelsalin(ass, name, dbg, t) != 0)
        {
            if (init != null)
            {
                Call(init, null, idx_class, null, null);
            }
            if (cctor != null)
            {
                Call(cctor, null, idx_class, null, null);
            }
        }
    }

    public ToTelsalin(System.Reflection.Assembly ass, string name, int dbg, Type t)
    {
        _ToTelsalin(ass, name, dbg, t);
    }

    /// <summary>
    /// Passing 0 as target means the object's own class index; any other target is used as given.
    /// </summary>
    public unsafe object Call(string Name, string PropName, int target, object args, Type RsltType)
    {
        return Module1.SyncCall(sdyalog, (target == 0) ? idx_class : target, idx_class, delegates.GetThunks(), Name, PropName, args, RsltType);
    }

    /// <summary>
    /// Passing null as the value makes this a read; SetTriggeredField passes the new value to the
    /// same routine.
    /// </summary>
    public unsafe object GetTriggeredField(int idx, string FieldName, Type FieldType)
    {
        return Module1.SyncAccessField(sdyalog, idx, idx_class, delegates.GetThunks(), FieldName, null, FieldType);
    }

    public unsafe void SetTriggeredField(int idx, string FieldName, object Value, Type FieldType)
    {
        Module1.SyncAccessField(sdyalog, idx, idx_class, delegates.GetThunks(), FieldName, Value, FieldType);
    }

    public void InstanceDestroy(int idx)
    {
    }
}
