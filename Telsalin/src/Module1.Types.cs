using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

unsafe partial class Module1 {

	/// <summary>
	/// names: assembly file names (or paths) separated by ';'. Each is looked for among the domain's
	/// assemblies by file name (FindAssemblyByFile), else loaded into the domain (the current one
	/// when none is given) from the path given or from the runtime's own folder. The list handed
	/// back holds the assemblies of the list ass, when given, followed by these.
	/// </summary>
	public static unsafe void* _LoadAssemblies(sTelsalinInterfaces* sdyalog, void* domain, void* ass, sbyte* names) {
		AppDomain ad = (domain != null)?(AppDomain)GetSavedObject(domain):AppDomain.CurrentDomain;
		List<System.Reflection.Assembly> list = new List<System.Reflection.Assembly>();
		if (ass != null)
			list.AddRange((System.Reflection.Assembly[])GetSavedObject(ass));
		foreach (string name in new string(names).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)) {
			System.Reflection.Assembly a = FindAssemblyByFile(ad.GetAssemblies(), name);
			if (a == null)
				a = ad.Load(AssemblyName.GetAssemblyName(File.Exists(name)?name:Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), name)));
			list.Add(a);
		}
		return(SaveObject(list.ToArray()));
	}

	/// <summary>
	/// 1 when some type of the assembly list is in the namespace name or in one below it, else 0.
	/// </summary>
	public static unsafe int _IsNamespace(sTelsalinInterfaces* sdyalog, void* ass, sbyte* name) {
		return((ass != null)?HasNamespace((System.Reflection.Assembly[])GetSavedObject(ass), new string(name)):0);
	}

	/// <summary>
	/// What the dotted name is in the current domain: 1 a type, 2 a namespace, 0 neither.
	/// </summary>
	public static int _IsTypeOrNamespace(string list) {
		if (GetTypeFromCurrentDomain(list) != null)
			return(1);
		return((HasNamespace(AppDomain.CurrentDomain.GetAssemblies(), list) != 0)?2:0);
	}

	public static int HasNamespace(System.Reflection.Assembly[] a, string name) {
		string below = name + ".";
		for (int i = 0; i < a.Length; i++)
			if (a[i] != null)
				try {
					foreach (Type t in a[i].GetTypes())
						if (t.Namespace != null && (t.Namespace == name || t.Namespace.StartsWith(below)))
							return(1);
				}
				catch (Exception) {
				}
		return(0);
	}

	/// <summary>
	/// Whether name is a method of t, else a property, a field or an event, among its public static
	/// members (inherited ones too), its instance members when there is an object o, and its
	/// non-public ones when bit 1 of flags is set. Gives the member's kind as MemberTypes (8 method,
	/// 16 property, 4 field, 2 event), 0 when there is none. *list gets the handle of the member
	/// list the later calls take: MethodBase[] (the overloads), PropertyInfo[], FieldInfo[] or
	/// EventInfo[], a base member hidden by one of the same signature left out (CheckBaseClasses).
	/// *fnsyn gets the syntax in IsInterfaceMethod's bits: 1 a method, 2 it takes arguments (some
	/// overload has parameters, or the property is indexed), 4 it gives a value (some overload is
	/// not void, the property can be read, a field); 0 for an event.
	/// </summary>
	public static unsafe int _IsMember(Type t, object o, sbyte* name, int* fnsyn, void** list, int flags) {
		string n = new string(name);
		BindingFlags binding = BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy;
		if ((flags & 1) != 0)
			binding |= BindingFlags.NonPublic;
		if (o != null)
			binding |= BindingFlags.Instance;
		MemberTypes[] kinds = { MemberTypes.Method, MemberTypes.Property, MemberTypes.Field, MemberTypes.Event };
		Type[] lists = { typeof(MethodBase), typeof(PropertyInfo), typeof(FieldInfo), typeof(EventInfo) };
		*fnsyn = 0;
		for (int i = 0; i < kinds.Length; i++) {
			MemberInfo[] mi = CheckBaseClasses(t, (i == 0)?FindMethods(t, binding, n):t.FindMembers(kinds[i], binding, Type.FilterName, n));
			if (mi.Length == 0)
				continue;
			Array a = Array.CreateInstance(lists[i], mi.Length);
			mi.CopyTo(a, 0);
			foreach (MemberInfo m in mi) {
				MethodInfo mt = m as MethodInfo;
				PropertyInfo pi = m as PropertyInfo;
				if (mt != null)
					*fnsyn |= 1 | ((mt.GetParameters().Length != 0)?2:0) | ((!TelsalinNet.Utils.IsVoid(mt.ReturnType))?4:0);
				else if (pi != null)
					*fnsyn |= ((pi.GetIndexParameters().Length != 0)?2:0) | (pi.CanRead?4:0);
				else if (m is FieldInfo)
					*fnsyn |= 4;
			}
			*list = SaveObject(a);
			return((int)kinds[i]);
		}
		return(0);
	}

	/// <summary>
	/// cp holds a member's name and gets its description back: the signature of each public member
	/// of that name (a base member hidden by one of the same signature left out), one a line when
	/// full is set, else the first alone, cut to what len bytes hold with the closing 0. Gives the
	/// description's whole length, 0 when there is no such member.
	/// </summary>
	public static unsafe int _GetDesc(void* handle, void* type, sbyte* cp, int len, int full) {
		Type t = GetSavedType(GetSavedObject(handle), type);
		MemberInfo[] mi = (t == null)?new MemberInfo[0]:CheckBaseClasses(t, t.GetMember(new string(cp), BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy));
		if (mi.Length == 0)
			return(0);
		string s = mi[0].ToString();
		for (int i = 1; full != 0 && i < mi.Length; i++)
			s += "\n" + mi[i];
		int n = Math.Min(s.Length, len - 1);
		for (int i = 0; i < n; i++)
			cp[i] = (sbyte)s[i];
		cp[n] = 0;
		return(s.Length);
	}

	/// <summary>
	/// The names of t's members of the kinds that the MemberTypes bits of classes ask for (its top
	/// bit is the caller's), each once, the bridge's own members left out (BinOurs): a vector of
	/// names.
	/// </summary>
	public static unsafe Pocket* _GetMembers(sTelsalinInterfaces* sdyalog, Type t, int classes, BindingFlags binding) {
		MemberInfo[] mi = BinOurs(t.FindMembers((MemberTypes)(classes & (int)MemberTypes.All), binding, null, null));
		List<string> names = new List<string>();
		foreach (MemberInfo m in mi)
			if (!names.Contains(m.Name))
				names.Add(m.Name);
		return(ObjectToPock(sdyalog, names.ToArray()));
	}

	/// <summary>
	/// rslt gets the type and its bases down to System.Object, one item a class: its full name and
	/// those of the interfaces it adds to its base's. Gives 0 when there is no type.
	/// </summary>
	public static unsafe int _GetClassTree(sTelsalinInterfaces* sdyalog, void* handle, void* type, LOCALP* rslt) {
		Type t = GetSavedType(GetSavedObject(handle), type);
		if (t == null)
			return(0);
		List<object> tree = new List<object>();
		for (; t != null; t = t.BaseType) {
			List<string> level = new List<string>();
			level.Add(t.FullName);
			foreach (Type i in t.GetInterfaces())
				if (t.BaseType == null || !i.IsAssignableFrom(t.BaseType))
					level.Add(i.FullName);
			tree.Add(level.ToArray());
		}
		rslt->lp = ObjectToPock(sdyalog, tree.ToArray());
		return(1);
	}

	/// <summary>
	/// Line n (from 0) of the .NET stack as it stands, this call's own frame left out, as a
	/// character vector; null past the end.
	/// </summary>
	public static unsafe Pocket* _GetNthStackSection(sTelsalinInterfaces* sdyalog, int n) {
		string[] s = new StackTrace(1).ToString().Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
		return((n >= 0 && n < s.Length)?ObjectToPock(sdyalog, s[n].Trim()):null);
	}
}
