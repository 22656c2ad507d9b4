using System;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;

partial class TelsalinNamespace {

   internal unsafe Type GetActiveType(Hashtable _NamespaceDictionary, Pocket *p, uint flags, Type tDefault, sbyte *desc, int verbose) {
      throw new NotImplementedException();
   }

   internal unsafe FunctionDefinition[] GetFunctionDefinitions(LOCALP *Fn) {
      throw new NotImplementedException();
   }

   internal unsafe void EmitFunctionOverloads(Hashtable _NamespaceDictionary, LOCALP *Fn) {
      throw new NotImplementedException();
   }

   internal unsafe void EmitField(Hashtable _NamespaceDictionary, LOCALP *fld, uint flags) {
      throw new NotImplementedException();
   }

   internal unsafe void EmitEvent(Hashtable _NamespaceDictionary, LOCALP *@event) {
      throw new NotImplementedException();
   }

   internal unsafe TelsalinNamespace AddNamespace(LOCALP *Class, int id, sbyte *name, sbyte *@base, sbyte *ints, sbyte *file, void *asms, int dbg) {
      throw new NotImplementedException();
   }

   internal int FinalizeNamespace() {
      throw new NotImplementedException();
   }

   internal int IsInterface() {
      throw new NotImplementedException();
   }

   internal string GetPropertyAccessorName(string name, uint flags, bool set) {
      throw new NotImplementedException();
   }

   internal unsafe Pocket *GetAtts(LOCALP *Fn) {
      throw new NotImplementedException();
   }

   internal void EmitInstanceFieldInitializerIL(ILGenerator il, FieldBuilder fb) {
      throw new NotImplementedException();
   }

   internal void EmitSharedFieldInitializerIL(ILGenerator il, FieldBuilder fb) {
      throw new NotImplementedException();
   }
}

partial class TelsalinWorkspace {

   internal unsafe TelsalinWorkspace(sTelsalinInterfaces *_sdyalog, sbyte *name, sbyte *wsid, sbyte *file, int flags, int ptrs, int isolation) {
      throw new NotImplementedException();
   }

   internal unsafe TelsalinNamespace AddNamespace(LOCALP *Class, int id, sbyte *name, sbyte *@base, sbyte *ints, sbyte *file, void *asms, int dbg) {
      throw new NotImplementedException();
   }

   internal unsafe void *FinalizeWorkspace(sbyte *name, sbyte *resource, sbyte *wsid) {
      throw new NotImplementedException();
   }

   internal void AddWorkspaceAttribute(AssemblyBuilder ab, byte[] ws) {
      throw new NotImplementedException();
   }
}

unsafe partial class Module1 {

	public static unsafe CustomAttributeBuilder GetAttribute(sTelsalinInterfaces* sdyalog, Pocket* a) {
		throw new NotImplementedException();
	}
}
