using System;
using System.Reflection;

unsafe partial class Module1 {

	public static unsafe void* _LoadAssemblies(sTelsalinInterfaces* sdyalog, void* domain, void* ass, sbyte* names) {
		throw new NotImplementedException();
	}

	public static unsafe int _IsNamespace(sTelsalinInterfaces* sdyalog, void* ass, sbyte* name) {
		throw new NotImplementedException();
	}

	public static int _IsTypeOrNamespace(string list) {
		throw new NotImplementedException();
	}

	public static unsafe int _IsMember(Type t, object o, sbyte* name, int* fnsyn, void** list, int flags) {
		throw new NotImplementedException();
	}

	public static unsafe int _GetDesc(void* handle, void* type, sbyte* cp, int len, int full) {
		throw new NotImplementedException();
	}

	public static unsafe Pocket* _GetMembers(sTelsalinInterfaces* sdyalog, Type t, int classes, BindingFlags binding) {
		throw new NotImplementedException();
	}

	public static unsafe int _GetClassTree(sTelsalinInterfaces* sdyalog, void* handle, void* type, LOCALP* rslt) {
		throw new NotImplementedException();
	}

	public static unsafe Pocket* _GetNthStackSection(sTelsalinInterfaces* sdyalog, int n) {
		throw new NotImplementedException();
	}
}
