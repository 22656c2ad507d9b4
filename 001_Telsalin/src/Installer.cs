using System;
using System.IO;

unsafe partial class Module1 {

	public static FileInfo[] GetInstalledConfigFiles(int is64bit) {
		throw new NotImplementedException();
	}

	public static void AddSupportToConfigFile(string file, int add) {
		throw new NotImplementedException();
	}

	public static unsafe int pd(string s, sbyte* cp, int len) {
		throw new NotImplementedException();
	}
}
