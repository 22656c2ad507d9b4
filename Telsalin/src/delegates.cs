    
/// <summary>
/// Signatures for the callbacks between the interpreter and .NET. They must match the native side
/// exactly, in parameter order, count and types, because they are marshalled as function pointers.
/// sTelsalinInterfaces is passed by reference so both sides share one structure.
/// </summary>
internal unsafe delegate int del_AbortNetThread(void * __unnamed000);
/// <summary>
/// The ref sTelsalinInterfaces parameter marshals as a pointer to the caller's structure. None of
/// these delegates carries an UnmanagedFunctionPointer attribute, so a native pointer made from one
/// uses the default Winapi calling convention, and stays valid only while the delegate object is
/// reachable.
/// </summary>
internal unsafe delegate int del_Break(ref sTelsalinInterfaces __unnamed000, sbyte * __unnamed001);
/// <summary>
/// With no pointer parameters, this signature is declared without the unsafe modifier.
/// </summary>
internal delegate int del_BridgeStop(ref sTelsalinInterfaces __unnamed000);
internal unsafe delegate int del_CallBaseConstructor(ref sTelsalinInterfaces __unnamed000, void * handle, void * type, Pocket * * args);
internal unsafe delegate int del_CallMethod(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, void * __unnamed002, LOCALP * __unnamed003, int __unnamed004);
/// <summary>
/// Returns a raw pointer-sized value instead of an int status, as do the other void* and Pocket*
/// results below.
/// </summary>
internal unsafe delegate void * del_Cast(ref sTelsalinInterfaces __unnamed000, int __unnamed001, void * __unnamed002, void * __unnamed003, LOCALP * __unnamed004);
/// <summary>
/// Takes no arguments and returns nothing, so only the call itself crosses the boundary.
/// </summary>
internal delegate void del_CheckThreadAbort();
/// <summary>
/// The bool result marshals by default as a four-byte Win32 BOOL, so the native side must return a
/// 32-bit value where nonzero means true.
/// </summary>
internal unsafe delegate bool del_ClassImplementsMember(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, void * __unnamed002, byte * __unnamed003, uint __unnamed004);
internal delegate int del_ClearAppDomain(ref sTelsalinInterfaces __unnamed000);
internal delegate int del_Compact(ref sTelsalinInterfaces __unnamed000);
internal unsafe delegate void * del_CreateTelsalinException(ref sTelsalinInterfaces __unnamed000, int __unnamed001, byte * __unnamed002, byte * __unnamed003, byte * __unnamed004);
internal unsafe delegate void * del_CreateException(ref sTelsalinInterfaces __unnamed000, LOCALP * __unnamed001);
internal unsafe delegate int del_CreateNetThread(ref sTelsalinInterfaces __unnamed000, void * __unnamed001);
/// <summary>
/// Along with del_InUse, del_SetThunks and del_SetUnicodeTable, takes no sTelsalinInterfaces
/// reference.
/// </summary>
internal unsafe delegate int del_Destroy(void * __unnamed000, int __unnamed001);
internal unsafe delegate int del_DisplayException(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, int __unnamed002);
internal unsafe delegate void *del_DupHandle(ref sTelsalinInterfaces __unnamed000, void *instance);
/// <summary>
/// Returns nothing; unlike most neighbours, its parameters are named.
/// </summary>
internal unsafe delegate void del_EmitDestroy(ref sTelsalinInterfaces sdyalog, void * hEmit);
internal unsafe delegate int del_EmitEvent(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, void * __unnamed002, LOCALP * __unnamed003);
internal unsafe delegate int del_EmitField(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, void * __unnamed002, LOCALP * __unnamed003, uint __unnamed004);
internal unsafe delegate int del_EmitFunction(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, void * __unnamed002, LOCALP * __unnamed003);
internal unsafe delegate void * del_EnumeratorCreate(ref sTelsalinInterfaces __unnamed000, void * __unnamed001);
internal unsafe delegate int del_EnumeratorGetAll(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, LOCALP * __unnamed002);
internal unsafe delegate int del_EnumeratorGetNext(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, LOCALP * __unnamed002);
internal unsafe delegate int del_Equality(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, void * __unnamed002);
internal delegate int del_ExitApplication(ref sTelsalinInterfaces __unnamed000, int __unnamed001);
internal unsafe delegate int del_FinalizeNamespace(ref sTelsalinInterfaces __unnamed000, void * __unnamed001);
internal unsafe delegate void * del_FinalizeWorkspace(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, sbyte * __unnamed002, sbyte * __unnamed003, sbyte * __unnamed004);
/// <summary>
/// Takes one tagNET_FROM_APL pointer after the shared structure instead of separate handles and
/// LOCALP arguments; del_FindPropMatch has the same shape.
/// </summary>
internal unsafe delegate int del_FindMethodMatch(ref sTelsalinInterfaces __unnamed000, tagNET_FROM_APL * __unnamed001);
internal unsafe delegate void * del_FindNetDefaultProp(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, void * __unnamed002, uint * __unnamed003);
internal unsafe delegate uint del_FindOverrideTargets(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, void * __unnamed002, LOCALP * __unnamed003);
internal unsafe delegate int del_FindPropMatch(ref sTelsalinInterfaces __unnamed000, tagNET_FROM_APL * __unnamed001);
internal unsafe delegate void * del_GetBaseImplementation(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, void * __unnamed002);
internal unsafe delegate int del_GetClassTree(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, void * __unnamed002, LOCALP * __unnamed003);
internal unsafe delegate void * del_GetConstructors(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, int * __unnamed002);
internal unsafe delegate void * del_GetControlHandle(ref sTelsalinInterfaces __unnamed000, void * __unnamed001);
internal unsafe delegate int del_GetDefaultProperty(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, void * __unnamed002, LOCALP * __unnamed003);
internal unsafe delegate int del_GetDesc(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, void * __unnamed002, sbyte * __unnamed003, int __unnamed004, int __unnamed005);
/// <summary>
/// The two void** parameters let the callee write two pointers back to the caller in addition to
/// the int result.
/// </summary>
internal unsafe delegate int del_GetEventArgs(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, sbyte * __unnamed002, LOCALP * __unnamed003, void ** __unnamed004, void ** __unnamed005);
internal unsafe delegate int del_GetField(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, void * __unnamed002, LOCALP * __unnamed003);
internal unsafe delegate uint del_GetMemberFlags(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, byte * __unnamed002, uint __unnamed003);
/// <summary>
/// classes and NonPublic are plain ints after the two handles; the result comes back as a Pocket
/// pointer.
/// </summary>
internal unsafe delegate Pocket * del_GetMembers(ref sTelsalinInterfaces sdyalog, void * handle, void * type, int classes, int NonPublic);
internal unsafe delegate void * del_GetMyType(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, void * __unnamed002, Pocket * __unnamed003);
internal unsafe delegate Pocket * del_GetNthStackSection(ref sTelsalinInterfaces __unnamed000, int __unnamed001);
internal unsafe delegate int del_GetProperty(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, void * __unnamed002, LOCALP * __unnamed003);
internal unsafe delegate void * del_GetTypeBuilder(ref sTelsalinInterfaces __unnamed000, void * __unnamed001);
internal unsafe delegate uint del_GetTypeFlags(ref sTelsalinInterfaces __unnamed000, void * __unnamed001);
internal unsafe delegate void * del_GetTypeOf(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, sbyte * __unnamed002);
internal delegate int del_InSysError(ref sTelsalinInterfaces __unnamed000, int __unnamed001, int __unnamed002);
internal unsafe delegate int del_InUse(void * __unnamed000);
internal unsafe delegate int del_InstallMetaDataForType(ref sTelsalinInterfaces __unnamed000, sbyte * __unnamed001);
internal unsafe delegate int del_IsInterfaceMethod(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, sbyte * __unnamed002);
/// <summary>
/// The int* and void** parameters are slots the callee can fill alongside the int result.
/// </summary>
internal unsafe delegate int del_IsMember(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, void * __unnamed002, sbyte * __unnamed003, int * __unnamed004, void ** __unnamed005, int __unnamed006);
internal unsafe delegate int del_IsNamespace(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, sbyte * __unnamed002);
internal unsafe delegate int del_IsType(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, sbyte * __unnamed002, void ** __unnamed003);
internal unsafe delegate int del_IsTypeOrNamespace(ref sTelsalinInterfaces __unnamed000, sbyte * __unnamed001);
internal delegate int del_ListAllMetaData(ref sTelsalinInterfaces __unnamed000);
internal unsafe delegate void * del_Load(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, sbyte * __unnamed002, void * __unnamed003, LOCALP * __unnamed004);
internal unsafe delegate void * del_LoadAssemblies(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, void * __unnamed002, sbyte * __unnamed003);
internal unsafe delegate int del_LoadAssembly(ref sTelsalinInterfaces __unnamed000, sbyte * __unnamed001, int __unnamed002);
internal unsafe delegate int del_NameIsEvent(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, void * __unnamed002, sbyte * __unnamed003);
/// <summary>
/// Eleven parameters, whose order and types must line up one for one with the native declaration.
/// </summary>
internal unsafe delegate void * del_NewNamespace(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, void * __unnamed002, LOCALP * __unnamed003, int __unnamed004, sbyte * __unnamed005, sbyte * __unnamed006, sbyte * __unnamed007, sbyte * __unnamed008, void * __unnamed009, int __unnamed010);
internal unsafe delegate void * del_NewWorkspace(ref sTelsalinInterfaces __unnamed000, sbyte * __unnamed001, sbyte * __unnamed002, sbyte * __unnamed003, int __unnamed004, int __unnamed005, int __unnamed006);
internal unsafe delegate int del_RaiseEvent(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, sbyte * __unnamed002, LOCALP * __unnamed003);
internal unsafe delegate Pocket * del_ReadUnicodeFile(ref sTelsalinInterfaces __unnamed000, sbyte * __unnamed001, int __unnamed002);
internal unsafe delegate int del_RemoveAllEvents(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, void * __unnamed002);
/// <summary>
/// Two LOCALP pointers, args and res, surround the handles hl and hr, with fn last as an int.
/// </summary>
internal unsafe delegate int del_RunOperator(ref sTelsalinInterfaces __unnamed000, LOCALP * args, void * hl, void * hr, LOCALP * res, int fn);
/// <summary>
/// The single-handle counterpart of del_RunOperator: no res pointer and only hr.
/// </summary>
internal unsafe delegate int del_RunmOperator(ref sTelsalinInterfaces __unnamed000, LOCALP * args, void * hr, int fn);
internal unsafe delegate int del_SetDefaultProperty(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, void * __unnamed002, LOCALP * __unnamed003);
internal unsafe delegate int del_SetEventHandler(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, int __unnamed002, void * __unnamed003, int __unnamed004, int __unnamed005, sbyte * __unnamed006, sbyte * __unnamed007);
internal unsafe delegate int del_SetField(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, void * __unnamed002, LOCALP * __unnamed003);
internal unsafe delegate int del_SetProperty(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, void * __unnamed002, LOCALP * __unnamed003, int __unnamed004);
/// <summary>
/// Takes a plain int and returns nothing.
/// </summary>
internal delegate void del_SetThunks(int idyalog);
/// <summary>
/// ushort* points to 16-bit values, the width of a UTF-16 code unit.
/// </summary>
internal unsafe delegate void del_SetUnicodeTable(ushort * __unnamed000);
/// <summary>
/// handle is a void**, a pointer to handle pointers, followed by two ints.
/// </summary>
internal unsafe delegate int del_SortRefArray(ref sTelsalinInterfaces __unnamed000, void ** handle, int __unnamed002, int __unnamed003);
internal unsafe delegate int del__Sync(ref sTelsalinInterfaces __unnamed000, void * __unnamed001);
internal unsafe delegate int del__ToString(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, void * __unnamed002, LOCALP * __unnamed003);
internal unsafe delegate Pocket * del_delObjectToPock(ref sTelsalinInterfaces __unnamed000, void * __unnamed001, int __unnamed002);
internal unsafe delegate void * del_delPockToType(ref sTelsalinInterfaces __unnamed000, Pocket * __unnamed001, void * __unnamed002);
