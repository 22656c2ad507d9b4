using System;
using System.Runtime.InteropServices;

/// <summary>
/// One 4-byte word of the interpreter's memory. A pocket is an array of these words: word 0 its
/// length in words, word 2 the type cell, the shape words from word 3 (one per axis) and then the
/// data. Addresses the interpreter stores in a word are 32 bits, so its memory lies below 4 GB.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
public unsafe struct Pocket {
   public int word;

   public static implicit operator int(Pocket p) { return p.word; }
   public static explicit operator uint(Pocket p) { return (uint)p.word; }
   public static explicit operator Pocket*(Pocket p) { return (Pocket*)(uint)p.word; }
   public static explicit operator sbyte*(Pocket p) { return (sbyte*)(uint)p.word; }

   /// <summary>
   /// The type cell, word 2: bits 0-3 the kind, 4-7 the rank, 8-11 the element type.
   /// </summary>
   public int _o_i_nsr__cell {
      get { fixed (Pocket* self = &this) return self[2].word; }
      set { fixed (Pocket* self = &this) self[2].word = value; }
   }

   /// <summary>
   /// An attribute pocket (the list that GetAtts gives; Emit.cs gives the other pockets of
   /// emitting) is a nested vector of four items: word 3 is its shape, word 4 the next attribute
   /// of the list (0 at the end), word 5 the parameter name it belongs to (0 for the member
   /// itself), word 6 the attribute's type name and word 7 its arguments.
   /// </summary>
   public Pocket* next {
      get { fixed (Pocket* self = &this) return (Pocket*)self[4]; }
   }

   public uint ns {
      get { fixed (Pocket* self = &this) return (uint)self[5].word; }
   }
}

/// <summary>
/// An interpreter local: a slot that holds a pocket, read and written by the bridge.
/// </summary>
public unsafe struct LOCALP {
   public Pocket* lp;
}

/// <summary>
/// The request block of FindMethodMatch/InvokeMethodMatch and FindPropMatch/InvokePropMatch.
/// tagNET_FROM_APL, tagNET_FROM_APL1 and tagNET_FROM_APL2 are three views of one block and share
/// its offsets.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 64)]
public unsafe struct tagNET_FROM_APL {
   [FieldOffset(0)] public ThreadMap* map;
   [FieldOffset(8)] public int object_id;
   [FieldOffset(32)] public int native_pointer;
   [FieldOffset(36)] public int return_object;
   [FieldOffset(40)] public int return_type;
}

[StructLayout(LayoutKind.Explicit, Size = 64)]
public unsafe struct tagNET_FROM_APL1 {
   [FieldOffset(8)] public int object_id;
   [FieldOffset(12)] public int class_id;
   [FieldOffset(16)] public int instance;
   [FieldOffset(20)] public int byref_object_id;
   [FieldOffset(24)] public int is_base;
   /// <summary>What FindMethodMatch and FindPropMatch read: the handle of the member list
   /// (IsMember's, or GetConstructors'), the arguments' pocket (0 for none) and, for a
   /// property, nonzero to set it (the arguments then end with the value).</summary>
   [FieldOffset(44)] public int members;
   [FieldOffset(48)] public int args;
   [FieldOffset(52)] public int set;
}

[StructLayout(LayoutKind.Explicit, Size = 64)]
public unsafe struct tagNET_FROM_APL2 {
   [FieldOffset(28)] public int index;
}

/// <summary>
/// The interpreter's record of a .NET thread made by CreateNetThread.
/// </summary>
public unsafe struct ThreadMap {
   public int del_thunks;
   public void* hDelegates;
   public uint threadId;
   public void* hSem;
   public int thread_obj;
   public int rslt_obj;
   public int rexc_obj;
   public int SIGNAL;
}

/// <summary>
/// The forms of the interpreter's services, as the bridge calls them. The interpreter offers each
/// service through a delegate of the same form (under Mono a function pointer made from a delegate
/// gives that delegate back).
/// </summary>
internal unsafe delegate Pocket* GetPocketFn(int words);
internal unsafe delegate int CallFunctionFn(sbyte* name, Pocket* left, Pocket* right, LOCALP* result);
internal unsafe delegate void OutputFn(ushort* text, int length);
internal unsafe delegate int CallMemberFn(int thunks, int target, int idx_class, sbyte* name, sbyte* prop, Pocket* args, LOCALP* result);
internal unsafe delegate int AccessFieldFn(int thunks, int idx, int idx_class, sbyte* name, Pocket* value, LOCALP* result);
internal unsafe delegate void UnloadDomainFn(int thunks, sbyte* domain, sbyte* assembly);
internal unsafe delegate int ThreadLoopFn(ThreadMap* map, void* a, void* b);
internal unsafe delegate int LoadWorkspaceFn(byte* ws, int length, sbyte* wsid, int debug);
internal unsafe delegate int ClassIndexFn(sbyte* name);

/// <summary>
/// The services the interpreter offers the bridge. Each member is a native-callable function
/// pointer that the interpreter fills in.
/// </summary>
public unsafe struct ITelsalin {
   /// <summary>int CallFunction(sbyte* name, Pocket* left, Pocket* right, LOCALP* result): runs
   /// the named interpreter function (monadic when left is null, niladic when right is null too)
   /// and leaves its result in result->lp; gives 0, or the interpreter's error number.</summary>
   public void* CallFunction;
   /// <summary>void Output(ushort* text, int length): writes text to the session.</summary>
   public void* Output;
   /// <summary>void UnloadDomain(int thunks, sbyte* domain, sbyte* assembly): the AppDomain of that
   /// name, whose entry table is thunks and which holds the exported assembly, goes.</summary>
   public void* UnloadDomain;
   /// <summary>int LoadWorkspace(byte* ws, int length, sbyte* wsid, int debug): the runtime takes
   /// the workspace of an exported assembly (its bytes), its source's name and its debug flags; 0
   /// or the interpreter's error number.</summary>
   public void* LoadWorkspace;
}

public unsafe struct ITelsalinObjects {
   /// <summary>void AddType(ushort* name, int nameLength, ushort* assembly, int assemblyLength):
   /// tells the interpreter of a .NET type by its full name and its assembly's name.</summary>
   public void* AddType;
   /// <summary>int CallMember(int thunks, int target, int idx_class, sbyte* name, sbyte* prop,
   /// Pocket* args, LOCALP* result): runs the named function of the instance target (or of the
   /// class idx_class when target is the class), for the property prop (null for a method), with
   /// args as its right argument (null for none); 0 or the interpreter's error number.</summary>
   public void* CallMember;
   /// <summary>int AccessField(int thunks, int idx, int idx_class, sbyte* name, Pocket* value,
   /// LOCALP* result): sets the named field of the instance idx (or of the class when idx is 0)
   /// to value, or reads it into result when value is null; 0 or the interpreter's error
   /// number.</summary>
   public void* AccessField;
   /// <summary>int ClassIndex(sbyte* name): the index of the workspace's class of that name, 0
   /// when it has none.</summary>
   public void* ClassIndex;
}

/// <summary>
/// GetPocket(words): a new pocket of that many words from the interpreter's memory, zeroed but
/// for word 0, its length.
/// </summary>
public unsafe struct ITelsalinMemoryManager {
   public void* GetPocket;
}

public unsafe struct ITelsalinTranslate {
}

public unsafe struct ITelsalinSync {
   /// <summary>int ThreadLoop(ThreadMap* map, void* a, void* b): the interpreter's thread loop,
   /// run by the .NET thread of the map until it is aborted: it waits on map->hSem for the
   /// interpreter's work and runs it.</summary>
   public void* ThreadLoop;
}

/// <summary>
/// The interpreter's critical section (sTelsalinInterfaces.semap): calls into the interpreter
/// from its own thread (OwningThread) run at once; calls from any other thread wait their turn on
/// LockSemaphore (a semaphore of count 1, held while the interpreter is busy) and release it after.
/// </summary>
public unsafe struct _RTL_CRITICAL_SECTION {
   public uint OwningThread;
   public void* LockSemaphore;
}

public struct HINSTANCE__ {
}

public struct HKEY__ {
}

public struct _SECURITY_ATTRIBUTES {
}
