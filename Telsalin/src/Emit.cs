using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

/// <summary>
/// The interpreter's pockets for what it emits. Each is a nested vector whose item 0 is its
/// attribute list (the first attribute pocket, 0 for none; see Pocket.next), and then:
///  a class:    item 1 its flags (1 an interface);
///  a function: item 1 its name, item 2 its flags, item 3 its signatures, one nested vector each:
///              the result type's name ('' for none), then a type name and an argument name for
///              each argument;
///  a field:    item 1 its name, item 2 its type's name, item 3 its initial value (0 for none);
///  an event:   item 1 its name, item 2 its delegate type's name.
/// Flags are 32-bit integer scalars. A function's flags: 1 private, 2 protected, 64 shared,
/// 32768 virtual (the bits _GetMemberFlags gives), 256 a property's get accessor, 512 its set
/// accessor, 1024 a constructor; a field's flags (EmitField's argument): 1, 2 and 64 as for
/// functions. Type names are full names, found among the types being built or in the assembly
/// list.
/// </summary>
partial class TelsalinNamespace {

   internal const uint PRIVATE = 1, FAMILY = 2, SHARED = 64, VIRTUAL = 32768, PROPGET = 256, PROPSET = 512, CTOR = 1024;

   static unsafe Pocket *Item(Pocket *p, int i) {
      return (Pocket *)p[4 + i];
   }

   internal unsafe Type GetActiveType(Hashtable _NamespaceDictionary, Pocket *p, uint flags, Type tDefault, sbyte *desc, int verbose) {
      string name = Module1.PockToString(p);
      if(name == null || name.Length == 0)
	 return tDefault;
      Type t = FindActiveType(_NamespaceDictionary, name);
      if(t == null && verbose != 0)
	 throw new TypeLoadException(new string(desc) + "unknown type: " + name);
      return t;
   }

   unsafe Type FindActiveType(Hashtable dict, string name) {
      return (dict[name] as Type) ?? Module1._IsType(_assemblies, name);
   }

   internal unsafe FunctionDefinition[] GetFunctionDefinitions(LOCALP *Fn) {
      Pocket *f = Fn->lp;
      uint flags = (uint)Item(f, 2)[3];
      MethodAttributes atts = ((flags & PRIVATE) != 0) ? MethodAttributes.Private : ((flags & FAMILY) != 0) ? MethodAttributes.Family : MethodAttributes.Public;
      if((flags & SHARED) != 0) atts |= MethodAttributes.Static;
      if((flags & VIRTUAL) != 0) atts |= MethodAttributes.Virtual;
      Pocket *sigs = Item(f, 3);
      FunctionDefinition[] all = new FunctionDefinition[0];
      for(int i = 0; i < Module1.Bound(sigs); i++) {
	 Pocket *s = Item(sigs, i);
	 FunctionDefinition fd = new FunctionDefinition();
	 fd.Name = Module1.PockToString(Item(f, 1));
	 fd.atts = atts;
	 fd.ReturnType = GetActiveType(_NamespaceDictionary, Item(s, 0), flags, typeof(void), null);
	 int n = (int)(Module1.Bound(s) - 1) / 2;
	 fd.ArgTypes = new Type[n];
	 fd.ArgNames = new string[n];
	 for(int j = 0; j < n; j++) {
	    fd.ArgTypes[j] = GetActiveType(_NamespaceDictionary, Item(s, 1 + 2 * j), flags, null, null);
	    fd.ArgNames[j] = Module1.PockToString(Item(s, 2 + 2 * j));
	 }
	 all = fd.Append(all);
      }
      return all;
   }

   /// <summary>
   /// A name with a dot ("ICalc.Add") implements that interface's member explicitly, as a private
   /// method of that name. A property's accessors join the property of the function's name.
   /// </summary>
   internal unsafe void EmitFunctionOverloads(Hashtable _NamespaceDictionary, LOCALP *Fn) {
      uint flags = (uint)Item(Fn->lp, 2)[3];
      bool set = (flags & PROPSET) != 0;
      bool prop = (flags & (PROPGET | PROPSET)) != 0;
      foreach(FunctionDefinition fd in GetFunctionDefinitions(Fn)) {
	 if((flags & CTOR) != 0) {
	    ConstructorBuilder cb = TypeBuilder_DefineConstructor(_TypeBuilder, fd.ArgTypes);
	    AddConstructorAttributes(cb, Fn);
	    for(int i = 0; i < fd.ArgNames.Length; i++)
	       cb.DefineParameter(i + 1, ParameterAttributes.None, fd.ArgNames[i]);
	    EmitConstructorBody(cb.GetILGenerator(), fd.Name, fd.ArgTypes);
	    _HasConstructor = 1;
	    continue;
	 }
	 int dot = fd.Name.LastIndexOf('.');
	 string name = fd.Name.Substring(0, dot + 1) + GetPropertyAccessorName(fd.Name, flags, set);
	 MethodBuilder mb = (dot >= 0) ? TypeBuilder_DefinePrivateMethod(_TypeBuilder, name, fd.ReturnType, fd.ArgTypes)
	    : ((fd.atts & MethodAttributes.Static) != 0) ? TypeBuilder_DefineStaticMethod(_TypeBuilder, name, fd.ReturnType, fd.ArgTypes)
	    : ((fd.atts & MethodAttributes.MemberAccessMask) == MethodAttributes.Private) ? TypeBuilder_DefinePrivateMethod(_TypeBuilder, name, fd.ReturnType, fd.ArgTypes)
	    : ((fd.atts & MethodAttributes.MemberAccessMask) == MethodAttributes.Family) ? TypeBuilder_DefineFamilyMethod(_TypeBuilder, name, fd.ReturnType, fd.ArgTypes)
	    : ((fd.atts & MethodAttributes.Virtual) != 0 || IsInterface() != 0) ? TypeBuilder_DefineVirtualMethod(_TypeBuilder, name, fd.ReturnType, fd.ArgTypes)
	    : TypeBuilder_DefineMethod(_TypeBuilder, name, fd.ReturnType, fd.ArgTypes);
	 AddMethodAttributes(mb, Fn);
	 for(int i = 0; i < fd.ArgNames.Length; i++)
	    AddParameterAttributes(mb.DefineParameter(i + 1, ParameterAttributes.None, fd.ArgNames[i]), Fn);
	 if(IsInterface() == 0) {
	    bool shared = (fd.atts & MethodAttributes.Static) != 0;
	    ILGenerator il = mb.GetILGenerator();
	    EmitCall(il, fd.Name, prop ? fd.Name : null, !shared, shared ? 0 : 1, fd.ArgTypes, fd.ReturnType);
	    if(fd.ReturnType == typeof(void))
	       il.Emit(OpCodes.Pop);
	    else
	       il.Emit(fd.ReturnType.IsValueType ? OpCodes.Unbox_Any : OpCodes.Castclass, fd.ReturnType);
	    il.Emit(OpCodes.Ret);
	 }
	 if(dot >= 0)
	    OverrideInterfaceMethod(mb, fd.Name, flags);
	 else if(IsInterface() == 0)
	    EmitBaseDefinitionCall(mb, fd.ArgTypes);
	 if(prop) {
	    PropertyBuilder pb = _PropDictionary[fd.Name] as PropertyBuilder;
	    int n = fd.ArgTypes.Length - (set ? 1 : 0);
	    if(pb == null) {
	       Type[] index = new Type[n];
	       Array.Copy(fd.ArgTypes, index, n);
	       pb = _TypeBuilder.DefineProperty(fd.Name, PropertyAttributes.None, set ? fd.ArgTypes[n] : fd.ReturnType, index);
	       _PropDictionary[fd.Name] = pb;
	    }
	    if(set) pb.SetSetMethod(mb); else pb.SetGetMethod(mb);
	 }
      }
   }

   /// <summary>
   /// The call into the interpreter: ToTelsalin.Call(name, prop, target, args, result type), where
   /// target is the instance's index (0, the class itself, when there is no instance) and args is
   /// null for no argument, the argument itself for one, and an object[] of them for more.
   /// </summary>
   void EmitCall(ILGenerator il, string name, string prop, bool instance, int first, Type[] args, Type rslt) {
      il.Emit(OpCodes.Ldsfld, _ToTelsalinBuilder);
      il.Emit(OpCodes.Ldstr, name);
      if(prop == null) il.Emit(OpCodes.Ldnull); else il.Emit(OpCodes.Ldstr, prop);
      if(instance) {
	 il.Emit(OpCodes.Ldarg_0);
	 il.Emit(OpCodes.Call, _get_idx);
      } else
	 il.Emit(OpCodes.Ldc_I4_0);
      if(args.Length == 0)
	 il.Emit(OpCodes.Ldnull);
      else if(args.Length == 1)
	 EmitArg(il, first, args[0]);
      else {
	 il.Emit(OpCodes.Ldc_I4, args.Length);
	 il.Emit(OpCodes.Newarr, typeof(object));
	 for(int i = 0; i < args.Length; i++) {
	    il.Emit(OpCodes.Dup);
	    il.Emit(OpCodes.Ldc_I4, i);
	    EmitArg(il, first + i, args[i]);
	    il.Emit(OpCodes.Stelem_Ref);
	 }
      }
      if(rslt == typeof(void))
	 il.Emit(OpCodes.Ldnull);
      else
	 EmitTypeOf(il, rslt);
      il.Emit(OpCodes.Callvirt, typeof(ToTelsalin).GetMethod("Call"));
   }

   static void EmitArg(ILGenerator il, int i, Type t) {
      il.Emit(OpCodes.Ldarg, (short)i);
      if(t.IsValueType) il.Emit(OpCodes.Box, t);
   }

   static void EmitTypeOf(ILGenerator il, Type t) {
      il.Emit(OpCodes.Ldtoken, t);
      il.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"));
   }

   /// <summary>
   /// A constructor runs the base's parameterless constructor, then the interpreter function
   /// name on the class with its arguments, which gives the new instance's index, then the
   /// instance fields' initializers.
   /// </summary>
   void EmitConstructorBody(ILGenerator il, string name, Type[] args) {
      EmitBaseConstructor(_TypeBuilder, il);
      il.Emit(OpCodes.Ldarg_0);
      EmitCall(il, name, null, false, 1, args, typeof(int));
      il.Emit(OpCodes.Unbox_Any, typeof(int));
      il.Emit(OpCodes.Stfld, _idxBuilder);
      il.Emit(OpCodes.Ldarg_0);
      il.Emit(OpCodes.Call, _InitializeInstanceFields);
      il.Emit(OpCodes.Ret);
   }

   internal unsafe void EmitField(Hashtable _NamespaceDictionary, LOCALP *fld, uint flags) {
      Pocket *f = fld->lp;
      FieldAttributes a = ((flags & PRIVATE) != 0) ? FieldAttributes.Private : ((flags & FAMILY) != 0) ? FieldAttributes.Family : FieldAttributes.Public;
      if((flags & SHARED) != 0) a |= FieldAttributes.Static;
      FieldBuilder fb = _TypeBuilder.DefineField(Module1.PockToString(Item(f, 1)), GetActiveType(_NamespaceDictionary, Item(f, 2), flags, null, null), a);
      Pocket *v = Item(f, 3);
      if(v != null) {
	 // The initial value goes into the assembly as its pocket, word for word.
	 byte[] bytes = new byte[v[0] * 4];
	 Marshal.Copy((IntPtr)v, bytes, 0, bytes.Length);
	 fb.SetCustomAttribute(new CustomAttributeBuilder(typeof(InitialFieldValue).GetConstructor(new Type[] { typeof(byte[]) }), new object[] { bytes }));
	 (((flags & SHARED) != 0) ? _InitializedSharedFields : _InitializedInstanceFields).Add(fb);
      }
      for(Pocket *at = GetAtts(fld); at != null; at = at->next) {
	 CustomAttributeBuilder abuilder = Module1.GetAttribute(sdyalog, at);
	 if(abuilder != null) fb.SetCustomAttribute(abuilder);
      }
   }

   /// <summary>
   /// A public event with a private field of its delegate type, of the same name, that its add
   /// and remove accessors combine into.
   /// </summary>
   internal unsafe void EmitEvent(Hashtable _NamespaceDictionary, LOCALP *@event) {
      string name = Module1.PockToString(Item(@event->lp, 1));
      Type t = GetActiveType(_NamespaceDictionary, Item(@event->lp, 2), 0, null, null);
      FieldBuilder fb = _TypeBuilder.DefineField(name, t, FieldAttributes.Private);
      EventBuilder eb = _TypeBuilder.DefineEvent(name, EventAttributes.None, t);
      eb.SetAddOnMethod(EventAccessor("add_", name, fb, "Combine"));
      eb.SetRemoveOnMethod(EventAccessor("remove_", name, fb, "Remove"));
      for(Pocket *at = GetAtts(@event); at != null; at = at->next) {
	 CustomAttributeBuilder abuilder = Module1.GetAttribute(sdyalog, at);
	 if(abuilder != null) eb.SetCustomAttribute(abuilder);
      }
   }

   MethodBuilder EventAccessor(string prefix, string name, FieldBuilder fb, string op) {
      MethodBuilder mb = _TypeBuilder.DefineMethod(prefix + name, MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName, typeof(void), new Type[] { fb.FieldType });
      ILGenerator il = mb.GetILGenerator();
      il.Emit(OpCodes.Ldarg_0);
      il.Emit(OpCodes.Ldarg_0);
      il.Emit(OpCodes.Ldfld, fb);
      il.Emit(OpCodes.Ldarg_1);
      il.Emit(OpCodes.Call, typeof(Delegate).GetMethod(op, new Type[] { typeof(Delegate), typeof(Delegate) }));
      il.Emit(OpCodes.Castclass, fb.FieldType);
      il.Emit(OpCodes.Stfld, fb);
      il.Emit(OpCodes.Ret);
      return mb;
   }

   /// <summary>
   /// A nested class of this one.
   /// </summary>
   internal unsafe TelsalinNamespace AddNamespace(LOCALP *Class, int id, sbyte *name, sbyte *@base, sbyte *ints, sbyte *file, void *asms, int dbg) {
      TelsalinNamespace ns = new TelsalinNamespace(sdyalog, asms);
      ns.Define(null, _TypeBuilder, _NamespaceDictionary, _ptrs, Class, id, name, @base, ints, file, dbg);
      return ns;
   }

   /// <summary>
   /// The type for a class (in the module, or nested in outer), registered under its name in the
   /// workspace's dictionary. base and ints (interface names separated by commas) may be null or
   /// empty. A class gets its ToTelsalin (a static field), the field holding its instance's index
   /// and the methods that initialize its fields; an interface gets none of them.
   /// </summary>
   internal unsafe void Define(ModuleBuilder mb, TypeBuilder outer, Hashtable dict, int ptrs, LOCALP *Class, int id, sbyte *name, sbyte *@base, sbyte *ints, sbyte *file, int dbg) {
      _NamespaceDictionary = dict;
      _Name = new string(name);
      _ptrs = ptrs;
      _idxTemplate = id;
      _debug = dbg;
      _nsr_flags = (uint)Item(Class->lp, 1)[3];
      _PropDictionary = new Hashtable();
      _InitializedInstanceFields = new ArrayList();
      _InitializedSharedFields = new ArrayList();
      Type baseType = null;
      string b = (@base == null) ? "" : new string(@base);
      if(b.Length != 0 && null == (baseType = FindActiveType(dict, b)))
	 throw new TypeLoadException("unknown type: " + b);
      string[] names = (ints == null) ? new string[0] : new string(ints).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
      Type[] interfaces = new Type[names.Length];
      for(int i = 0; i < names.Length; i++)
	 if(null == (interfaces[i] = FindActiveType(dict, names[i].Trim())))
	    throw new TypeLoadException("unknown type: " + names[i]);
      TypeAttributes ta = ((_nsr_flags & 1) != 0) ? TypeAttributes.Interface | TypeAttributes.Abstract : TypeAttributes.Class;
      _TypeBuilder = (outer == null) ? mb.DefineType(_Name, TypeAttributes.Public | ta, baseType, interfaces)
	 : outer.DefineNestedType(_Name, TypeAttributes.NestedPublic | ta, baseType, interfaces);
      dict[_Name] = _TypeBuilder;
      for(Pocket *at = GetAtts(Class); at != null; at = at->next) {
	 CustomAttributeBuilder abuilder = Module1.GetAttribute(sdyalog, at);
	 if(abuilder != null) _TypeBuilder.SetCustomAttribute(abuilder);
      }
      if(file != null)
	 _TypeBuilder.SetCustomAttribute(new CustomAttributeBuilder(typeof(TelsalinSourceFileAttribute).GetConstructor(new Type[] { typeof(string) }), new object[] { new string(file) }));
      if(IsInterface() != 0)
	 return;
      _ToTelsalinBuilder = _TypeBuilder.DefineField("_ToTelsalin", typeof(ToTelsalin), FieldAttributes.Private | FieldAttributes.Static);
      _idxBuilder = _TypeBuilder.DefineField("_idx", typeof(int), FieldAttributes.Private);
      _get_idx = _TypeBuilder.DefineMethod("get_idx", MethodAttributes.Private | MethodAttributes.HideBySig, typeof(int), Type.EmptyTypes);
      ILGenerator il = _get_idx.GetILGenerator();
      il.Emit(OpCodes.Ldarg_0);
      il.Emit(OpCodes.Ldfld, _idxBuilder);
      il.Emit(OpCodes.Ret);
      _InitializeInstanceFields = _TypeBuilder.DefineMethod("InitializeInstanceFields", MethodAttributes.Private | MethodAttributes.HideBySig, typeof(void), Type.EmptyTypes);
      _InitializeSharedFields = _TypeBuilder.DefineMethod("InitializeSharedFields", MethodAttributes.Private | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
   }

   /// <summary>
   /// Completes a class and creates its type. Its static constructor makes its ToTelsalin: in the
   /// session (the workspace has ptrs) with the interface block, ptrs, the class's id and debug;
   /// in an exported assembly (no ptrs) from the assembly, the class's name, debug and the type.
   /// Then it runs the shared fields' initializers. A class with no constructor function gets a
   /// parameterless one that runs the function of the class's own name.
   /// </summary>
   internal unsafe int FinalizeNamespace() {
      if(IsInterface() == 0) {
	 DefineInstanceFieldInitializers();
	 DefineSharedFieldInitializers();
	 ILGenerator il = _TypeBuilder.DefineTypeInitializer().GetILGenerator();
	 if(_ptrs != 0) {
	    il.Emit(OpCodes.Ldc_I4, (int)sdyalog);
	    il.Emit(OpCodes.Ldc_I4, _ptrs);
	    il.Emit(OpCodes.Ldc_I4, _idxTemplate);
	    il.Emit(OpCodes.Ldc_I4, _debug);
	    il.Emit(OpCodes.Newobj, typeof(ToTelsalin).GetConstructor(new Type[] { typeof(int), typeof(int), typeof(int), typeof(int) }));
	 } else {
	    EmitTypeOf(il, _TypeBuilder);
	    il.Emit(OpCodes.Callvirt, typeof(Type).GetProperty("Assembly").GetGetMethod());
	    il.Emit(OpCodes.Ldstr, _Name);
	    il.Emit(OpCodes.Ldc_I4, _debug);
	    EmitTypeOf(il, _TypeBuilder);
	    il.Emit(OpCodes.Newobj, typeof(ToTelsalin).GetConstructor(new Type[] { typeof(Assembly), typeof(string), typeof(int), typeof(Type) }));
	 }
	 il.Emit(OpCodes.Stsfld, _ToTelsalinBuilder);
	 il.Emit(OpCodes.Call, _InitializeSharedFields);
	 il.Emit(OpCodes.Ret);
	 if(_HasConstructor == 0)
	    EmitConstructorBody(TypeBuilder_DefineConstructor(_TypeBuilder, Type.EmptyTypes).GetILGenerator(), _Name, Type.EmptyTypes);
      }
      _TypeBuilder.CreateType();
      return 1;
   }

   internal int IsInterface() {
      return ((_TypeBuilder.Attributes & TypeAttributes.Interface) != 0) ? 1 : 0;
   }

   /// <summary>
   /// The method name for a function: its last name, with "get_" or "set_" before it for a
   /// property's accessor.
   /// </summary>
   internal string GetPropertyAccessorName(string name, uint flags, bool set) {
      string n = Module1.LastName(name);
      if((flags & (PROPGET | PROPSET)) != 0)
	 n = (set ? "set_" : "get_") + n;
      return n;
   }

   internal unsafe Pocket *GetAtts(LOCALP *Fn) {
      return Item(Fn->lp, 0);
   }

   internal void EmitInstanceFieldInitializerIL(ILGenerator il, FieldBuilder fb) {
      il.Emit(OpCodes.Ldarg_0);
      EmitInitialValue(il, fb);
      il.Emit(OpCodes.Stfld, fb);
   }

   internal void EmitSharedFieldInitializerIL(ILGenerator il, FieldBuilder fb) {
      EmitInitialValue(il, fb);
      il.Emit(OpCodes.Stsfld, fb);
   }

   void EmitInitialValue(ILGenerator il, FieldBuilder fb) {
      il.Emit(OpCodes.Ldsfld, _ToTelsalinBuilder);
      il.Emit(OpCodes.Ldtoken, fb);
      il.Emit(OpCodes.Call, typeof(FieldInfo).GetMethod("GetFieldFromHandle", new Type[] { typeof(RuntimeFieldHandle) }));
      il.Emit(OpCodes.Callvirt, typeof(ToTelsalin).GetMethod("InitialValue"));
      il.Emit(fb.FieldType.IsValueType ? OpCodes.Unbox_Any : OpCodes.Castclass, fb.FieldType);
   }
}

partial class TelsalinWorkspace {
   internal int _isolation;

   /// <summary>
   /// name is the assembly's name, wsid the workspace the classes come from (its source), file
   /// the assembly's file, in whose folder it is built and saved.
   /// </summary>
   internal unsafe TelsalinWorkspace(sTelsalinInterfaces *_sdyalog, sbyte *name, sbyte *wsid, sbyte *file, int flags, int ptrs, int isolation) {
      sdyalog = _sdyalog;
      _File = Path.GetFullPath(new string(file));
      _src_file = wsid;
      _flags = flags;
      _ptrs = ptrs;
      _isolation = isolation;
      _NamespaceDictionary = new Hashtable();
      _AssemblyName = new AssemblyName(new string(name));
      _AssemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(_AssemblyName, AssemblyBuilderAccess.RunAndSave, Path.GetDirectoryName(_File));
      _ModuleBuilder = _AssemblyBuilder.DefineDynamicModule(_AssemblyName.Name, Path.GetFileName(_File));
      TelsalinDelegateAssembly._assembly = _AssemblyBuilder;
   }

   internal unsafe TelsalinNamespace AddNamespace(LOCALP *Class, int id, sbyte *name, sbyte *@base, sbyte *ints, sbyte *file, void *asms, int dbg) {
      TelsalinNamespace ns = new TelsalinNamespace(sdyalog, asms);
      ns.Define(_ModuleBuilder, null, _NamespaceDictionary, _ptrs, Class, id, name, @base, ints, file, dbg);
      return ns;
   }

   /// <summary>
   /// Embeds the workspace file wsid, sets the source, debug (the workspace's flags) and isolation
   /// attributes and saves the assembly to its file; gives the assembly's handle. resource, when
   /// given, is a Win32 resource file for the assembly.
   /// </summary>
   internal unsafe void *FinalizeWorkspace(sbyte *name, sbyte *resource, sbyte *wsid) {
      CreateResource(wsid);
      if(resource != null && *resource != 0)
	 _AssemblyBuilder.DefineUnmanagedResource(new string(resource));
      SetAttribute(typeof(TelsalinSourceFileAttribute), new string(_src_file));
      SetAttribute(typeof(TelsalinDebugAttribute), _flags);
      SetAttribute(typeof(TelsalinIsolationAttribute), _isolation);
      _AssemblyBuilder.Save(Path.GetFileName(_File));
      return Module1.SaveObject(Module1.CastAssembly(_AssemblyBuilder));
   }

   void SetAttribute(Type t, object arg) {
      _AssemblyBuilder.SetCustomAttribute(new CustomAttributeBuilder(t.GetConstructor(new Type[] { arg.GetType() }), new object[] { arg }));
   }

   internal void AddWorkspaceAttribute(AssemblyBuilder ab, byte[] ws) {
      ab.SetCustomAttribute(new CustomAttributeBuilder(typeof(BinaryAttribute).GetConstructor(new Type[] { typeof(byte[]) }), new object[] { ws }));
   }
}

public partial class ToTelsalin {

   /// <summary>
   /// A field's initial value (its InitialFieldValue, a pocket word for word) as the field's type,
   /// read from a copy of the pocket on the process heap.
   /// </summary>
   public unsafe object InitialValue(FieldInfo f) {
      try {
	 byte[] bytes = ((InitialFieldValue)f.GetCustomAttributes(typeof(InitialFieldValue), false)[0])._bytes;
	 Pocket *p = (Pocket *)Module1.HeapAlloc(Module1.GetProcessHeap(), 8, (uint)bytes.Length);
	 Marshal.Copy(bytes, 0, (IntPtr)p, bytes.Length);
	 try {
	    return Module1.PockToType(sdyalog, p, -1, f.FieldType);
	 }
	 finally {
	    Module1.HeapFree(Module1.GetProcessHeap(), 0, p);
	 }
      }
      catch(Exception e) {
	 throw new TelsalinInitFieldException(f.Name, e);
      }
   }
}

unsafe partial class Module1 {

	/// <summary>
	/// The attribute a pocket names (see Pocket.next): its type's full name, and its arguments,
	/// a nested vector (0 for none) given to the type's constructor of that many parameters; null
	/// when there is no such type or constructor.
	/// </summary>
	public static unsafe CustomAttributeBuilder GetAttribute(sTelsalinInterfaces* sdyalog, Pocket* a) {
		Type t = GetTypeFromCurrentDomain(PockToString((Pocket*)a[6]));
		Pocket* args = (Pocket*)a[7];
		if (t == null)
			return(null);
		foreach (ConstructorInfo c in t.GetConstructors()) {
			ParameterInfo[] ps = c.GetParameters();
			if (ps.Length != Bound(args))
				continue;
			object[] values = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++)
				values[i] = PockToType(sdyalog, (Pocket*)args[4 + i], -1, ps[i].ParameterType);
			return(new CustomAttributeBuilder(c, values));
		}
		return(null);
	}
}
