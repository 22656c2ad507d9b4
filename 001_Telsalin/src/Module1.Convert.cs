using System;
using System.Reflection;

unsafe partial class Module1 {

	public static unsafe Pocket* oa(sTelsalinInterfaces* sdyalog, object obj, int reuse) {
		throw new NotImplementedException();
	}

	public static unsafe object PockToObject(sTelsalinInterfaces* sdyalog, Pocket* p) {
		throw new NotImplementedException();
	}

	public static unsafe object PockToType(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		throw new NotImplementedException();
	}

	public static unsafe object NSRtoObject(sTelsalinInterfaces* sdyalog, Pocket* p) {
		throw new NotImplementedException();
	}

	public static unsafe Type ou(Type t, Pocket* p) {
		throw new NotImplementedException();
	}

	public static unsafe int of(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, TypeCode tcode) {
		throw new NotImplementedException();
	}

	public static unsafe int oj(Pocket* p, Type t, TypeCode tcode) {
		throw new NotImplementedException();
	}

	public static unsafe int ok(Pocket* p, Type t, TypeCode tcode) {
		throw new NotImplementedException();
	}

	public static unsafe int ol(Pocket* p, Type t, TypeCode tcode) {
		throw new NotImplementedException();
	}

	public static unsafe object APLBOOLToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		throw new NotImplementedException();
	}

	public static unsafe object APLCHARToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		throw new NotImplementedException();
	}

	public static unsafe bool should_save_object(object result, MethodBase method, int* return_object) {
		throw new NotImplementedException();
	}

	public static unsafe Pocket* _ReadUnicodeFile(sTelsalinInterfaces* sdyalog, string file, int bytes_to_read) {
		throw new NotImplementedException();
	}

	public static unsafe int _SortRefArray(sTelsalinInterfaces* sdyalog, void** handles, int len, int up) {
		throw new NotImplementedException();
	}

	public static unsafe void* _EnumeratorCreate(void* handle) {
		throw new NotImplementedException();
	}

	public static unsafe object _RunOperator(sTelsalinInterfaces* sdyalog, LOCALP* args, void* hl, void* hr, sbyte* name, int fn) {
		throw new NotImplementedException();
	}
}

public partial class ToTelsalinDelegates {

	public unsafe int RunOperator(sTelsalinInterfaces* sdyalog, LOCALP* args, void* hl, void* hr, LOCALP* res, int fn) {
		throw new NotImplementedException();
	}

	public unsafe int RunmOperator(sTelsalinInterfaces* sdyalog, LOCALP* args, void* hr, int fn) {
		throw new NotImplementedException();
	}

	public unsafe void* delPockToType(sTelsalinInterfaces* sdyalog, Pocket* p, void* type) {
		throw new NotImplementedException();
	}
}
