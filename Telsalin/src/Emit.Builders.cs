/*
 * Helpers that build dynamic .NET types with System.Reflection.Emit for the interpreter's
 * namespaces and workspaces, reading native Pocket and LOCALP records through raw pointers.
 * TelsalinNamespace holds the TypeBuilder and bookkeeping for one generated type. Its Define
 * helpers create members with fixed attribute sets and add Abstract when the type is an interface.
 * Its other methods emit IL for base-constructor calls, field-initializer bodies and "$BASE"
 * forwarding stubs, record overrides, and attach custom attributes from a linked list of records.
 * TelsalinWorkspace embeds a workspace's bytes into the assembly under construction, and
 * TelsalinDelegateAssembly exposes one static AssemblyBuilder.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Security;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Microsoft.VisualC;
using Microsoft.Win32;
using System.Collections.Generic;


class TelsalinNoConversionException : Exception {

   public TelsalinNoConversionException(string msg):base(msg) {
   }
}

partial class TelsalinNamespace {
   internal TypeBuilder _TypeBuilder;
   internal Hashtable _PropDictionary;
   internal string _Name;
   internal FieldBuilder _ToTelsalinBuilder;
   internal FieldBuilder _idxBuilder;
   internal MethodBuilder _get_idx;
   internal MethodBuilder _InitializeInstanceFields;
   internal MethodBuilder _InitializeSharedFields;
   internal int  _ptrs;
   internal int  _idxTemplate;
   internal int  _debug;
   internal unsafe void * _assemblies;
   /// <summary>
   /// Starts out as a fresh, empty table in the constructor.
   /// </summary>
   internal Hashtable _NamespaceDictionary;
   internal unsafe sTelsalinInterfaces * sdyalog;
   internal ArrayList _EventTypes;
   /// <summary>
   /// FieldBuilders whose initializer IL DefineInstanceFieldInitializers writes into
   /// _InitializeInstanceFields, in list order; _InitializedSharedFields plays the same role for
   /// static fields.
   /// </summary>
   internal ArrayList _InitializedInstanceFields;
   internal ArrayList _InitializedSharedFields;
   internal int  _HasConstructor;
   internal int  _HasClassConstructor;
   internal int  _HasDefaultMember;
   internal uint _nsr_flags;


   /// <summary>
   /// Keeps the native interface and assembly pointers exactly as given. Fields not set here keep
   /// their defaults (null or zero) until they are assigned.
   /// </summary>
   internal unsafe TelsalinNamespace(sTelsalinInterfaces * _telsalin, void * asms) {
      _NamespaceDictionary = new Hashtable();
      sdyalog = _telsalin;
      _assemblies = asms;
   }
	         
   /// <summary>
   /// Forwards to the six-argument overload with 1 as the final argument.
   /// </summary>
   internal unsafe Type  GetActiveType(Hashtable _NamespaceDictionary,
				     Pocket *p,uint flags,Type tDefault,sbyte *desc) {
      return GetActiveType(_NamespaceDictionary,p,flags,tDefault,desc,  1);
   }

   /// <summary>
   /// Every instance-member helper below ORs this in, so methods defined on an interface come out
   /// abstract; for any other type it adds 0 and changes nothing.
   /// </summary>
   internal MethodAttributes InterfaceAttributes() {
      MethodAttributes Attrs = 0;
      if(IsInterface()!=0) {
	 Attrs = MethodAttributes.Abstract;
      }
      return Attrs;
   }
		     


   /// <summary>
   /// ReuseSlot is the zero layout value, so a matching base virtual slot is taken over rather than
   /// a new slot being added. HideBySig hides base members only when both name and signature match.
   /// </summary>
   internal MethodBuilder TypeBuilder_DefineVirtualMethod(TypeBuilder _TypeBuilder,string name,
							  System.Type Result, System.Type [] ArgTypes) {
      return _TypeBuilder.DefineMethod(name,MethodAttributes.HideBySig|MethodAttributes.Public|
				       MethodAttributes.ReuseSlot|MethodAttributes.Virtual | InterfaceAttributes(), 
				       Result,ArgTypes);
   }
   
   /// <summary>
   /// Same as the virtual helper without Virtual, which gives an ordinary public instance method;
   /// ReuseSlot, being 0, adds nothing here.
   /// </summary>
   internal MethodBuilder TypeBuilder_DefineMethod(TypeBuilder _TypeBuilder,string name,
							  System.Type Result, System.Type [] ArgTypes) {
      return _TypeBuilder.DefineMethod(name,MethodAttributes.HideBySig |MethodAttributes.Public |
				       MethodAttributes.ReuseSlot| InterfaceAttributes(), 
				       Result,ArgTypes);
   }
   
   /// <summary>
   /// Family makes the virtual method visible only to this type and types derived from it.
   /// </summary>
   internal MethodBuilder TypeBuilder_DefineFamilyMethod(TypeBuilder _TypeBuilder,string name,
							  System.Type Result, System.Type [] ArgTypes) {
      return _TypeBuilder.DefineMethod(name,MethodAttributes.HideBySig|MethodAttributes.Virtual|MethodAttributes.Family|
				       MethodAttributes.ReuseSlot| InterfaceAttributes() , 
				       Result,ArgTypes);
   }
   
   internal MethodBuilder TypeBuilder_DefinePrivateMethod(TypeBuilder _TypeBuilder,string name,
							  System.Type Result, System.Type [] ArgTypes) {
      return _TypeBuilder.DefineMethod(name,MethodAttributes.HideBySig|MethodAttributes.Virtual|
				       MethodAttributes.Private|
				       MethodAttributes.ReuseSlot | InterfaceAttributes(), 
				       Result,ArgTypes);
   }
	  
   /// <summary>
   /// Static methods skip InterfaceAttributes, so they are never marked Abstract.
   /// </summary>
   internal MethodBuilder TypeBuilder_DefineStaticMethod(TypeBuilder _TypeBuilder,string name,
							  System.Type Result, System.Type [] ArgTypes) {
      return _TypeBuilder.DefineMethod(name,MethodAttributes.Static|MethodAttributes.Public,Result,ArgTypes);
   }

   /// <summary>
   /// The caller must supply the constructor body through the returned builder.
   /// </summary>
   internal   ConstructorBuilder TypeBuilder_DefineConstructor(TypeBuilder _TypeBuilder,Type [] ArgTypes) {
      return _TypeBuilder.DefineConstructor(MethodAttributes.Public,CallingConventions.Standard,ArgTypes);
   }
      
   internal void AddSynchronization() {
   }
         
   /// <summary>
   /// Looks for the base type's parameterless instance constructor, public or not. If it exists,
   /// emits ldarg.0 (this as the target) plus a call to it and returns 1; otherwise emits nothing
   /// and returns 0.
   /// </summary>
   internal int EmitBaseConstructor(TypeBuilder tb, ILGenerator IL) {
      Type basetype =tb.BaseType;
      basetype.ToString();
      Type [] args = new Type [] {};
      ParameterModifier [] mods = new ParameterModifier [] {};
      ConstructorInfo bc = basetype.GetConstructor(BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Instance,null,args,mods);
      if(null != bc) {

	 IL.Emit(OpCodes.Ldarg_0);
	 IL.Emit(OpCodes.Call,bc);
      }
      return (null == bc)?0:1;
   }
		    
	    
   /// <summary>
   /// Writes the complete body of _InitializeInstanceFields: one initializer per recorded field,
   /// then ret, so an empty list yields a body that only returns. The list must be complete before
   /// the call, because IL appended by a later call would land after the ret.
   /// </summary>
   internal void DefineInstanceFieldInitializers() {
      System.Collections.IEnumerator args = _InitializedInstanceFields.GetEnumerator();
      ILGenerator il = _InitializeInstanceFields.GetILGenerator();
      if(args.MoveNext()) {
	 do {
	    FieldBuilder c = args.Current as System.Reflection.Emit.FieldBuilder;
	    EmitInstanceFieldInitializerIL(il,c);
	 } while (args.MoveNext());
      }
      il.Emit(OpCodes.Ret);
   }
		    
		    

								  
   /// <summary>
   /// Static-field counterpart of DefineInstanceFieldInitializers, writing into
   /// _InitializeSharedFields.
   /// </summary>
   internal void DefineSharedFieldInitializers() {
      System.Collections.IEnumerator args = _InitializedSharedFields.GetEnumerator();
      ILGenerator il = _InitializeSharedFields.GetILGenerator();
      if(args.MoveNext()) {
	 do {
	    FieldBuilder c = args.Current as System.Reflection.Emit.FieldBuilder;
	    EmitSharedFieldInitializerIL(il,c);
	 } while (args.MoveNext());
      }
      il.Emit(OpCodes.Ret);
   }
   

   /// <summary>
   /// The type searched is everything before the last dot in name, e.g. "A.IFoo.Bar" gives
   /// "A.IFoo". The method looked up on it is whatever GetPropertyAccessorName returns. If either
   /// lookup finds nothing, no override is recorded. With no dot in name, LastIndexOf returns -1
   /// and Substring throws.
   /// </summary>
   internal unsafe void OverrideInterfaceMethod(MethodInfo fnBuilder, string name, uint flags) {

      int idx = name.LastIndexOf('.');
      string baseName = name.Substring(0,idx);
	  String propName = GetPropertyAccessorName(name,flags,false);
	 	  Type  type =  Module1.GetTypeFromCurrentDomain(baseName);
      if(type != null) {
	   MethodInfo baseMethod = type.GetMethod(propName);

			if(baseMethod!=null) {
				_TypeBuilder.DefineMethodOverride(fnBuilder, baseMethod);
			}
      }
   }
		           
   /// <summary>
   /// Walks Fn's attribute list and applies each record whose ns is 0 to the method. Records with a
   /// nonzero ns target a parameter and are left to AddParameterAttributes; a null builder from
   /// GetAttribute is skipped.
   /// </summary>
   internal unsafe void AddMethodAttributes(MethodBuilder builder,LOCALP * Fn) {

      for(Pocket *a=GetAtts(Fn);a!=null;a=a->next){
	 if(0==a->ns) {
	    CustomAttributeBuilder abuilder =  Module1.GetAttribute(sdyalog,a);
	    if(abuilder!=null) builder.SetCustomAttribute(abuilder);
	 }
      }
   }

   /// <summary>
   /// Here a nonzero ns is read as a pointer to a name record. The attribute applies only when that
   /// name equals the parameter's name exactly (ordinal, case-sensitive).
   /// </summary>
   internal unsafe void AddParameterAttributes(ParameterBuilder builder,LOCALP * Fn) {

      for(Pocket *a=GetAtts(Fn);a!=null;a=a->next){
	 uint ns = a->ns;
	 if(0!=ns && string.Equals(Module1.PockToString((Pocket*)ns),builder.Name)) {
	    CustomAttributeBuilder abuilder =  Module1.GetAttribute(sdyalog,a);
	    if(abuilder!=null) builder.SetCustomAttribute(abuilder);
	 }
      }
   }
		           
   /// <summary>
   /// Same selection as AddMethodAttributes: only records with ns 0 go on the constructor.
   /// </summary>
   internal unsafe void AddConstructorAttributes(ConstructorBuilder builder, LOCALP * Fn) {
      for(Pocket *a=GetAtts(Fn);a!=null;a=a->next){
	 if(0==a->ns){
	    CustomAttributeBuilder abuilder =  Module1.GetAttribute(sdyalog,a);
	    if(abuilder!=null) builder.SetCustomAttribute(abuilder);
	 }
      }
   }

   /// <summary>
   /// For a virtual method that has a base-type match on name and argument types, defines "$BASE"
   /// plus the name with the same attributes. Its body calls the base version with OpCodes.Call,
   /// which is non-virtual, so the base body runs even though fnBuilder overrides it. A non-virtual
   /// method or no match produces nothing.
   /// </summary>
   internal void EmitBaseDefinitionCall(MethodBuilder fnBuilder, Type [] ArgTypes) {

      if((fnBuilder.Attributes & MethodAttributes.Virtual)==0) {
	 return;
      }
      MethodInfo bm = _TypeBuilder.BaseType.GetMethod(fnBuilder.Name,
	                                              BindingFlags.Public|
	                                              BindingFlags.NonPublic|
	                                              BindingFlags.Instance|
	                                              BindingFlags.Static,
	                                              null,
	                                              ArgTypes,
	                                              null);

      if(null == bm) {
	 return;
      }
      MethodBuilder builder = _TypeBuilder.DefineMethod("$BASE" + fnBuilder.Name,fnBuilder.Attributes,fnBuilder.ReturnType,ArgTypes);
      ILGenerator ilg = builder.GetILGenerator();
      // The bound is inclusive so this comes first and then every argument: two argument types
      // emit ldarg 0, 1 and 2.
      for(int i = 0; i <= ArgTypes.Length;i++) {
	 ilg.Emit(OpCodes.Ldarg,(short)i);
      }

      ilg.Emit(OpCodes.Call,bm);

      ilg.Emit(OpCodes.Ret);

   }

   /// <summary>
   /// Each line has a 4-byte entry starting at byte 12. The high nibble of its first byte supplies
   /// bits 8–11 and the second byte bits 0–7, e.g. 0x3A, 0x25 gives 0x325. Values from 0x70 up
   /// return value minus 0x70 (0x325 gives 0x2B5). Values below 0x70 map in reverse onto 0xFFF down
   /// to 0xF90 (0 gives 0xFFF, 0x6F gives 0xF90).
   /// </summary>
   internal unsafe uint get_lab(Pocket *p,uint line) {
       byte * pb = (byte *)p;
       uint lab = (uint)(((pb[(line<<2)+12]&0xf0)<<4) | pb[(line<<2)+13]);
       if(lab<0x70)
           lab = 0x106f-lab;
       return lab - 0x70;
   }

   /// <summary>
   /// The text is a null-terminated byte string starting 28 bytes into the record; strlen measures
   /// it up to the terminator before conversion.
   /// </summary>
   internal unsafe string SymbolToString(Pocket * sym) {
       byte * ip = (byte *)sym + 28;
       uint Length = Module1.strlen((sbyte *)ip);
       return Module1.AVToString(ip,Length);
     
   }

}

partial class TelsalinWorkspace {
    internal AssemblyBuilder _AssemblyBuilder;
    internal ModuleBuilder _ModuleBuilder;
    internal AssemblyName _AssemblyName;
    internal Hashtable _NamespaceDictionary;
    internal string _File;
    internal unsafe sbyte * _src_file;
    internal int _ptrs;
    internal int _save;
    internal int _assemblies;
    internal int _flags;
    internal unsafe sTelsalinInterfaces *sdyalog;

 /// <summary>
 /// wsid is a null-terminated string, decoded with the system code page by the string constructor.
 /// The whole file is read into memory and passed to AddWorkspaceAttribute, so _AssemblyBuilder
 /// must already exist. The int cast limits the length to int range.
 /// </summary>
 internal unsafe void CreateResource(sbyte * wsid) {
   /* read entire workspace into a byte array */
   FileStream fs = File.Open(new string(wsid),FileMode.Open,FileAccess.Read);
   int len = (int)fs.Length;
   byte [] rsrc = new byte [len];
   rsrc.Initialize();
   fs.Read(rsrc,0,len);
   
   AddWorkspaceAttribute(_AssemblyBuilder,rsrc);
   fs.Close();
   
 }
}

/// <summary>
/// Static holder for one AssemblyBuilder; GetAssembly returns null until _assembly is assigned.
/// </summary>
public class TelsalinDelegateAssembly {
   internal static AssemblyBuilder _assembly;

   public static AssemblyBuilder GetAssembly() {
      return _assembly;

   }
}
