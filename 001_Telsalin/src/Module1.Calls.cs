using System;
using System.Reflection;

unsafe partial class Module1 {

	public static unsafe void* _Load(sTelsalinInterfaces* sdyalog, void* ass, sbyte* name, void* type, LOCALP* Args, ThreadMap* map) {
		throw new NotImplementedException();
	}

	public static unsafe void* _GetConstructors(void* type, int* flags) {
		throw new NotImplementedException();
	}

	public static unsafe int _CallBaseConstructor(sTelsalinInterfaces* sdyalog, void* handle, void* type, Pocket** args) {
		throw new NotImplementedException();
	}

	public static unsafe int _CallMethod(sTelsalinInterfaces* sdyalog, void* handle, void* methods, LOCALP* args, int baseref, ThreadMap* map) {
		throw new NotImplementedException();
	}

	public static unsafe int _GetProperty(sTelsalinInterfaces* sdyalog, void* handle, void* method, LOCALP* args, ThreadMap* map) {
		throw new NotImplementedException();
	}

	public static unsafe int _SetProperty(sTelsalinInterfaces* sdyalog, void* handle, void* method, LOCALP* args, ThreadMap* map, int indexable) {
		throw new NotImplementedException();
	}

	public static unsafe int _GetField(sTelsalinInterfaces* sdyalog, void* handle, void* method, LOCALP* args, ThreadMap* map) {
		throw new NotImplementedException();
	}

	public static unsafe int FindMatch(sTelsalinInterfaces* sdyalog, MethodBase[] info, LOCALP* Args, int verbose, int byrefs) {
		throw new NotImplementedException();
	}

	public static unsafe int _FindMethodMatch(sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl) {
		throw new NotImplementedException();
	}

	public static unsafe int _FindPropMatch(sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl) {
		throw new NotImplementedException();
	}

	public static unsafe void* _Cast(sTelsalinInterfaces* sdyalog, int code, void* type, void* handle, LOCALP* args) {
		throw new NotImplementedException();
	}

	public static unsafe int __ToString(sTelsalinInterfaces* sdyalog, void* handle, void* type, LOCALP* lp) {
		throw new NotImplementedException();
	}

	public static unsafe void* _FindNetDefaultProp(sTelsalinInterfaces* sdyalog, Type t, uint* fnsyn) {
		throw new NotImplementedException();
	}

	public static unsafe int ReturnException(sTelsalinInterfaces* sdyalog, Exception e) {
		throw new NotImplementedException();
	}
}
