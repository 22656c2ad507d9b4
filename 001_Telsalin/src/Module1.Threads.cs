using System;

unsafe partial class Module1 {

	public static unsafe int ow(sTelsalinInterfaces* sdyalog, ThreadMap* map, void* a, void* b) {
		throw new NotImplementedException();
	}

	public static unsafe void SyncAbortThread(ThreadMap* map) {
		throw new NotImplementedException();
	}

	public static unsafe object SyncCall(sTelsalinInterfaces* sdyalog, int target, int idx_class, int thunks, string Name, string PropName, object args, Type RsltType) {
		throw new NotImplementedException();
	}

	public static unsafe object SyncAccessField(sTelsalinInterfaces* sdyalog, int idx, int idx_class, int thunks, string FieldName, object Value, Type FieldType) {
		throw new NotImplementedException();
	}

	public static unsafe void SyncUnloadDomain(sTelsalinInterfaces* sdyalog, int thunks, int domain, int asmp) {
		throw new NotImplementedException();
	}
}
