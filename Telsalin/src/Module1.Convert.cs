using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

using TelsalinNetUtils=TelsalinNet.Utils;

unsafe partial class Module1 {

	delegate object PockConverter(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t);

	// The target families of the converters: the type codes in this order, then Enum and Object.
	static readonly TypeCode[] Families = { TypeCode.String, TypeCode.Char, TypeCode.Boolean, TypeCode.Byte, TypeCode.Int16, TypeCode.UInt16, TypeCode.Int32, TypeCode.UInt32, TypeCode.Single, TypeCode.Double };

	// One row per element type of a pocket (character, boolean, 8, 16, 32-bit integer, double,
	// nested), one column per family; a null entry leaves the pair to the general coercion.
	static readonly PockConverter[,] Converters = {
		{ APLCHARToString, APLCHARToChar, APLCHARToBoolean, APLCHARToByte, APLCHARToInt16, APLCHARToUInt16, APLCHARToInt32, APLCHARToUInt32, APLCHARToSingle, APLCHARToDouble, APLCHARToEnum, APLCHARToObject },
		{ APLBOOLToString, APLBOOLToChar, APLBOOLToInt32, APLBOOLToByte, null, null, APLBOOLToInt32, null, null, null, APLBOOLToEnum, null },
		{ APLSINTToString, APLSINTToChar, null, APLSINTToByte, APLSINTToInt16, APLSINTToUInt16, APLSINTToInt32, APLSINTToUInt32, APLSINTToSingle, APLSINTToDouble, APLSINTToEnum, null },
		{ APLINTGToString, APLINTGToChar, null, APLINTGToByte, APLINTGToInt16, APLINTGToUInt16, APLINTGToInt32, APLINTGToUInt32, APLINTGToSingle, APLINTGToDouble, APLINTGToEnum, null },
		{ APLLONGToString, APLLONGToChar, null, APLLONGToByte, APLLONGToInt16, APLLONGToUInt16, APLLONGToInt32, APLLONGToUInt32, APLLONGToSingle, APLLONGToDouble, APLLONGToEnum, null },
		{ APLDOUBToString, APLDOUBToChar, APLDOUBToBoolean, APLDOUBToByte, APLDOUBToInt16, APLDOUBToUInt16, APLDOUBToInt32, APLDOUBToUInt32, APLDOUBToSingle, APLDOUBToDouble, APLDOUBToEnum, null },
		{ APLPNTRToString, APLPNTRToChar, APLPNTRToBoolean, APLPNTRToByte, APLPNTRToInt16, APLPNTRToUInt16, APLPNTRToInt32, APLPNTRToUInt32, APLPNTRToSingle, APLPNTRToDouble, APLPNTRToEnum, APLPNTRToObject }
	};

	/// <summary>
	/// A .NET value as a new pocket from the interpreter's memory: strings, characters, booleans,
	/// numbers and arrays of them as data (other arrays nested), anything else as a reference
	/// holding a handle of its own (0 for null): the interpreter frees each such handle on its own
	/// (Destroy), so a handle given before may be freed already and is never given again.
	/// </summary>
	public static unsafe Pocket* ObjectToPock(sTelsalinInterfaces* sdyalog, object obj, int reuse) {
		int rank = 0, e = 6, bytes = 4, cell = 22741;
		Array a = null;
		if (obj != null && !should_save_object(obj, null, null)) {
			a = obj as Array;
			if (obj is string)
				a = ((string)obj).ToCharArray();
			else if (a == null) {
				a = Array.CreateInstance(obj.GetType(), 1);
				a.SetValue(obj, 0);
			}
			rank = (obj is Array) ? a.Rank : (obj is string) ? 1 : 0;
			// Integers take the smallest element type that holds every value of their type.
			Type et = a.GetType().GetElementType();
			switch (et.IsEnum ? TypeCode.Object : Type.GetTypeCode(et)) {
				case TypeCode.Char: e = 0; bytes = a.Length; break;
				case TypeCode.Boolean: e = 1; bytes = (a.Length + 7) / 8; break;
				case TypeCode.SByte: e = 2; bytes = a.Length; break;
				case TypeCode.Byte:
				case TypeCode.Int16: e = 3; bytes = 2 * a.Length; break;
				case TypeCode.UInt16:
				case TypeCode.Int32: e = 4; bytes = 4 * a.Length; break;
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Single:
				case TypeCode.Double: e = 5; bytes = 8 * a.Length; break;
				default: bytes = 4 * a.Length; break;
			}
			cell = ((e == 6) ? 15 : 7) | (rank << 4) | (e << 8);
		}
		GetPocketFn getPocket = (GetPocketFn)Marshal.GetDelegateForFunctionPointer((IntPtr)sdyalog->memory->GetPocket, typeof(GetPocketFn));
		Pocket* p = getPocket(3 + rank + (bytes + 3) / 4);
		p->_o_i_nsr__cell = cell;
		if (a == null) {
			p[3].word = (obj != null) ? (int)SaveObject(obj) : 0;
			return(p);
		}
		if (rank > 0)
			SetShapeFromArray(a, p, new int[rank], new int[rank], new int[rank]);
		byte* d = (byte*)(p + 3 + rank);
		int i = 0;
		foreach (object o in a) {
			switch (e) {
				case 0: d[i] = AVIndex((char)o); break;
				case 1: if ((bool)o) d[i >> 3] |= (byte)(0x80 >> (i & 7)); break;
				case 2: ((sbyte*)d)[i] = (sbyte)o; break;
				case 3: ((short*)d)[i] = Convert.ToInt16(o); break;
				case 4: ((int*)d)[i] = Convert.ToInt32(o); break;
				case 5: ((double*)d)[i] = Convert.ToDouble(o); break;
				default: ((int*)d)[i] = (int)ObjectToPock(sdyalog, o, reuse); break;
			}
			i++;
		}
		return(p);
	}

	/// <summary>
	/// The position of a character in the interpreter's table.
	/// </summary>
	static byte AVIndex(char c) {
		for (int i = 0; i < 256; i++)
			if (TelsalinNet.AV.ToUnicode((byte)i) == c)
				return((byte)i);
		throw(new TelsalinNoConversionException("the interpreter has no character U+" + ((int)c).ToString("X4")));
	}

	/// <summary>
	/// A pocket's own value: a scalar as its item, a character vector as a string, other arrays
	/// as .NET arrays of their rank, nested ones of objects; a reference as its object.
	/// </summary>
	public static unsafe object PockToObject(sTelsalinInterfaces* sdyalog, Pocket* p) {
		if (p == null)
			return(null);
		Type t = typeof(object);
		int rank = (p->_o_i_nsr__cell >> 4) & 15;
		if (unchecked((short)(p->_o_i_nsr__cell)) != 22741 && _IsFunction(p) == null) {
			t = ArrayElementType(t, p);
			if (rank == 1)
				t = (t == typeof(char)) ? typeof(string) : t.MakeArrayType();
			else if (rank > 1)
				t = t.MakeArrayType(rank);
		}
		return(PockToType(sdyalog, p, -1, t));
	}

	/// <summary>
	/// The pocket (its element el, or the whole of it when el is -1) as a value of type t, by the
	/// converter for its element type and the target's family. A converter's null means that
	/// pair does not convert, and gives TelsalinNoConversionException.
	/// </summary>
	public static unsafe object PockToType(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		if (unchecked((short)(p->_o_i_nsr__cell)) == 22741) {
			// A ByRef wrapper stands for its value where CanCoerceObject accepts it.
			object o = NSRtoObject(sdyalog, p);
			Telsalin.ByRef bref = Telsalin.ByRef.Convert(o);
			if (bref != null && (t.IsByRef || t.IsArray))
				o = bref.Value;
			return(Coerce(o, t.IsByRef ? t.GetElementType() : t));
		}
		if (t.IsByRef)
			t = t.GetElementType();
		Pocket* f = _IsFunction(p);
		if (f != null)
			return(CreateNamedDelegate(sdyalog, (int)f, 0, t, null));
		int e = (p->_o_i_nsr__cell >> 8) & 15;
		// A nested scalar stands for the pocket it encloses, as CanCoerceNested scores it.
		if (e == 6 && ((p->_o_i_nsr__cell >> 4) & 15) == 0)
			return(PockToType(sdyalog, (Pocket*)(p[3]), -1, t));
		Type et = t.IsArray ? t.GetElementType() : t;
		int k = et.IsEnum ? 10 : et.Equals(TelsalinNetUtils.typeof_Object()) ? 11 : Array.IndexOf(Families, Type.GetTypeCode(et));
		if (k >= 0 && Converters[e, k] != null) {
			object r = Converters[e, k](sdyalog, p, el, t);
			if (r == null)
				throw(new TelsalinNoConversionException("no conversion of this array to " + t));
			return(r);
		}
		return(Coerce((el < 0 || t.IsArray) ? PockToObject(sdyalog, p) : PockToType(sdyalog, p, el, ArrayElementType(t, p)), t));
	}

	/// <summary>
	/// The general coercion of a value to a type: as it is when it is one already, an array
	/// element by element, a simple value through Convert.
	/// </summary>
	static object Coerce(object v, Type t) {
		if (v == null || t.IsInstanceOfType(v))
			return(v);
		if (v is Array && t.IsArray)
			return(CopyArray((Array)v, t.GetElementType()));
		if (v is IConvertible && !t.IsEnum && Type.GetTypeCode(t) != TypeCode.Object)
			return(Convert.ChangeType(v, t));
		throw(new TelsalinNoConversionException("no conversion of " + v.GetType() + " to " + t));
	}

	/// <summary>
	/// The object of a reference pocket: word 3 holds its handle.
	/// </summary>
	public static unsafe object NSRtoObject(sTelsalinInterfaces* sdyalog, Pocket* p) {
		return(GetSavedObject((void*)(int)(p[3])));
	}

	/// <summary>
	/// The element type of the .NET array to build: an array target's own, otherwise the one
	/// that the pocket's data maps to.
	/// </summary>
	public static unsafe Type ArrayElementType(Type t, Pocket* p) {
		if (t.IsArray)
			return(t.GetElementType());
		switch ((p->_o_i_nsr__cell >> 8) & 15) {
			case 0:
				return(typeof(char));
			case 1:
				return(typeof(bool));
			case 5:
				return(typeof(double));
			case 6:
				return(TelsalinNetUtils.typeof_Object());
			default:
				return(typeof(int));
		}
	}

	/// <summary>
	/// The general coercion's score: the lowest, given when the pocket converts to t at all.
	/// </summary>
	public static unsafe int CanCoerceGeneral(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, TypeCode tcode) {
		try {
			PockToType(sdyalog, p, -1, t);
			return(1);
		}
		catch (Exception) {
			return(0);
		}
	}

	public static unsafe int CanCoerceInt8(Pocket* p, Type t, TypeCode tcode) {
		// 8-bit integers prefer Int32, the interpreter's own integers, then the types that hold
		// them, then floating point; enums take 50 as CanCoerceBoolean gives them.
		if (t.IsEnum)
			return(50);
		switch (tcode) {
			case TypeCode.Int32:
				return(200);
			case TypeCode.Int16:
				return(190);
			case TypeCode.Int64:
				return(100);
			case TypeCode.Byte:
			case TypeCode.UInt16:
			case TypeCode.UInt32:
				return(90);
			case TypeCode.Double:
				return(60);
			case TypeCode.Single:
				return(50);
			default:
				return(0);
		}
	}

	public static unsafe int CanCoerceInt16(Pocket* p, Type t, TypeCode tcode) {
		// A 16-bit integer is cut to fit a Byte, so that target scores low.
		return((tcode == TypeCode.Byte && !t.IsEnum) ? 40 : CanCoerceInt8(p, t, tcode));
	}

	public static unsafe int CanCoerceInt32(Pocket* p, Type t, TypeCode tcode) {
		// No converter takes 32-bit integers to the narrower types.
		if (!t.IsEnum && (tcode == TypeCode.Byte || tcode == TypeCode.Int16 || tcode == TypeCode.UInt16))
			return(0);
		return(CanCoerceInt8(p, t, tcode));
	}

	/// <summary>
	/// Booleans, eight to a byte with the first in the high bit: an array target is filled
	/// through SetBooleanElement, a Boolean target gets a bool, any other an Int32.
	/// </summary>
	public static unsafe object APLBOOLToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		byte* b = (byte*)((Pocket*)p + 3 + ((p[2] >> 4) & 15));
		int bools = (Type.GetTypeCode(t.IsArray ? t.GetElementType() : t) == TypeCode.Boolean) ? 1 : 0;
		if (t.IsArray) {
			Array a = CreateSimpleArray(p, t);
			uint[] elem = new uint[a.Rank], dims = new uint[a.Rank];
			for (int k = 0; k < a.Rank; k++)
				dims[k] = (uint)a.GetLength(k);
			for (int i = 0; i < a.Length; i++)
				SetBooleanElement(a, b[i >> 3] & (0x80 >> (i & 7)), elem, dims, (i < a.Length - 1) ? 1 : 0, bools);
			return(a);
		}
		if (el <= 0)
			el = 0;
		int v = (b[el >> 3] >> (7 - (el & 7))) & 1;
		return((bools != 0) ? (object)(v != 0) : v);
	}

	/// <summary>
	/// Characters to an Object target: an array of the pocket's shape, the character el, or the
	/// pocket's own value.
	/// </summary>
	public static unsafe object APLCHARToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
		if (t.IsArray) {
			Array a = CreateSimpleArray(p, t);
			APLCHARFillArrayChar(sdyalog, p, t, a);
			return(a);
		}
		if (el >= 0)
			return(APLCHARToChar(sdyalog, p, el, t));
		return(PockToObject(sdyalog, p));
	}

	/// <summary>
	/// A result is kept as an object (a reference for the interpreter) unless it is data: a
	/// string, an array, or a boolean, character or number other than an enum or Decimal.
	/// </summary>
	public static unsafe bool should_save_object(object result, MethodBase method, int* return_object) {
		TypeCode tc = Type.GetTypeCode(result.GetType());
		bool save = !(result is Array) && (result.GetType().IsEnum || ((tc < TypeCode.Boolean || tc > TypeCode.Double) && tc != TypeCode.String));
		if (return_object != null)
			*return_object = save ? 1 : 0;
		return(save);
	}

	public static unsafe Pocket* _ReadUnicodeFile(sTelsalinInterfaces* sdyalog, string file, int bytes_to_read) {
		char[] cs = __ReadUnicodeFile(file, bytes_to_read);
		return((cs == null) ? null : ObjectToPock(sdyalog, cs));
	}

	/// <summary>
	/// Sorts the handles by their objects' op_LessThan and op_GreaterThan, ascending when up is
	/// nonzero; 0 when the first object's type has no such operators.
	/// </summary>
	public static unsafe int _SortRefArray(sTelsalinInterfaces* sdyalog, void** handles, int len, int up) {
		object[] refs = new object[len];
		int[] order = new int[len];
		int[] saved = new int[len];
		for (int i = 0; i < len; i++) {
			refs[i] = GetSavedObject(handles[i]);
			order[i] = i;
			saved[i] = (int)handles[i];
		}
		Type t = refs[0].GetType();
		MethodInfo lt = t.GetMethod("op_LessThan", new Type[] { t, t });
		MethodInfo gt = t.GetMethod("op_GreaterThan", new Type[] { t, t });
		if (lt == null || gt == null)
			return(0);
		Array.Sort(order, new Telsalin.RefComparer(refs, lt, gt));
		if (up == 0)
			Array.Reverse(order);
		for (int i = 0; i < len; i++)
			handles[i] = (void*)saved[order[i]];
		return(1);
	}

	public static unsafe void* _EnumeratorCreate(void* handle) {
		IEnumerable e = GetSavedObject(handle) as IEnumerable;
		return((e == null) ? null : SaveObject(e.GetEnumerator()));
	}

	/// <summary>
	/// Runs the operator method name on the objects of hl and hr. A side without a handle is the
	/// data in args, converted to the other side's type; with neither hl nor args the operator is
	/// monadic on hr. Null when neither operand's type has such a method.
	/// </summary>
	public static unsafe object _RunOperator(sTelsalinInterfaces* sdyalog, LOCALP* args, void* hl, void* hr, sbyte* name, int fn) {
		object l = GetSavedObject(hl), r = GetSavedObject(hr);
		if (hr == null)
			r = PockToType(sdyalog, args->lp, -1, l.GetType());
		else if (hl == null && args != null)
			l = PockToType(sdyalog, args->lp, -1, r.GetType());
		object[] ops = (hl == null && args == null) ? new object[] { r } : new object[] { l, r };
		Type[] types = Type.GetTypeArray(ops);
		string n = new string(name);
		foreach (object o in ops) {
			MethodInfo m = o.GetType().GetMethod(n, types);
			if (m != null)
				return(m.Invoke(null, ops));
		}
		return(null);
	}
}

public partial class ToTelsalinDelegates {

	// The operator methods for the primitives "+-×÷∧∨=≠<>≤≥" (the last six compare), then the
	// monadic "-+~".
	static readonly string[] OperatorNames = { "op_Addition", "op_Subtraction", "op_Multiply", "op_Division", "op_BitwiseAnd", "op_BitwiseOr", "op_Equality", "op_Inequality", "op_LessThan", "op_GreaterThan", "op_LessThanOrEqual", "op_GreaterThanOrEqual", "op_UnaryNegation", "op_UnaryPlus", "op_LogicalNot" };

	/// <summary>
	/// A dyadic primitive (fn, its character's position in the interpreter's table) applied to
	/// objects: enums of one type add as flags, other types by their operator methods. 1 when
	/// res holds the result.
	/// </summary>
	public unsafe int RunOperator(sTelsalinInterfaces* sdyalog, LOCALP* args, void* hl, void* hr, LOCALP* res, int fn) {
		int i = "+-×÷∧∨=≠<>≤≥".IndexOf(TelsalinNet.AV.ToUnicode((byte)fn));
		if (i == 0 && Module1.AddEnum(sdyalog, args, hl, hr, res) != 0)
			return 1;
		if (i < 0)
			return 0;
		fixed (byte* name = Encoding.ASCII.GetBytes(OperatorNames[i] + "\0")) {
			if (i >= 6)
				return Module1.RunBoolOperator(sdyalog, args, hl, hr, res, (sbyte*)name, fn);
			return Module1.RunBinaryOperator(sdyalog, args, hl, hr, res, (sbyte*)name, fn);
		}
	}

	/// <summary>
	/// A monadic primitive applied to the object of hr; the result goes to args.
	/// </summary>
	public unsafe int RunmOperator(sTelsalinInterfaces* sdyalog, LOCALP* args, void* hr, int fn) {
		int i = "-+~".IndexOf(TelsalinNet.AV.ToUnicode((byte)fn));
		if (i < 0)
			return 0;
		fixed (byte* name = Encoding.ASCII.GetBytes(OperatorNames[12 + i] + "\0"))
			return Module1.RunBinaryOperator(sdyalog, null, null, hr, args, (sbyte*)name, fn);
	}

	/// <summary>
	/// The pocket as a value of the type whose handle is given; the result's handle.
	/// </summary>
	public unsafe void* delPockToType(sTelsalinInterfaces* sdyalog, Pocket* p, void* type) {
		return Module1.SaveObject(Module1.PockToType(sdyalog, p, -1, (Type)Module1.GetSavedObject(type)));
	}
}
