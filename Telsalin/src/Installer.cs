using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

unsafe partial class Module1 {

	/// <summary>
	/// The machine.config of each installed framework version. The settings store's value
	/// InstallRoot of HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\.NETFramework names the folder of the
	/// 32-bit frameworks (...\Microsoft.NET\Framework\); the 64-bit ones lie in its sibling
	/// Framework64. A version is a v* folder there that holds Config\machine.config. Throws when
	/// the store has no install root.
	/// </summary>
	public static unsafe FileInfo[] GetInstalledConfigFiles(int is64bit) {
		HKEY__* key;
		uint size = 1024;
		byte* buf = stackalloc byte[(int)size];
		int rc;
		// HKEY_LOCAL_MACHINE, opened for KEY_READ.
		fixed (byte* sub = Encoding.ASCII.GetBytes("SOFTWARE\\Microsoft\\.NETFramework\0"))
			rc = RegOpenKeyExA((HKEY__*)unchecked((int)0x80000002), (sbyte*)sub, 0, 0x20019, &key);
		if (rc == 0) {
			fixed (byte* name = Encoding.ASCII.GetBytes("InstallRoot\0"))
				rc = RegQueryValueExA(key, (sbyte*)name, null, null, buf, &size);
			RegCloseKey(key);
		}
		if (rc != 0)
			throw new IOException("The framework's install root is not in the settings store (error " + rc + ")");
		string root = Path.GetDirectoryName(new string((sbyte*)buf).TrimEnd('\\', '/'));
		string frameworks = Path.Combine(root, (is64bit != 0) ? "Framework64" : "Framework");
		List<FileInfo> found = new List<FileInfo>();
		foreach (DirectoryInfo v in new DirectoryInfo(frameworks).GetDirectories("v*")) {
			FileInfo f = new FileInfo(Path.Combine(Path.Combine(v.FullName, "Config"), "machine.config"));
			if (f.Exists)
				found.Add(f);
		}
		return(found.ToArray());
	}

	/// <summary>
	/// Registers (when add is set) the APL code provider of TelsalinCompiler in the configuration's
	/// system.codedom/compilers, keyed by its language; the file is written only when it changes,
	/// so a second run changes nothing.
	/// </summary>
	public static void AddSupportToConfigFile(string file, int add) {
		XmlDocument doc = new XmlDocument();
		doc.Load(file);
		XmlNode compilers = FindOrAddChild(doc, FindOrAddChild(doc, FindOrAddChild(doc, doc, "configuration"), "system.codedom"), "compilers");
		XmlNode entry = null;
		foreach (XmlNode n in compilers.ChildNodes) {
			XmlAttribute language = (n is XmlElement) ? GetAttribute(n, "language") : null;
			if (language != null && language.Value == "APL")
				entry = n;
		}
		if (entry != null || add == 0)
			return;
		XmlElement e = doc.CreateElement("compiler");
		e.SetAttribute("language", "APL");
		e.SetAttribute("extension", ".apl");
		e.SetAttribute("type", "Telsalin.Compiler.TelsalinCodeProvider, TelsalinCompiler");
		compilers.AppendChild(e);
		doc.Save(file);
	}

	/// <summary>
	/// Puts the string into the caller's buffer of len bytes as one-byte (ANSI) characters, cut to
	/// fit and ended by a zero byte; returns the string's full length, so a result of len or more
	/// tells the caller that the buffer was too small.
	/// </summary>
	public static unsafe int StringToBuffer(string s, sbyte* cp, int len) {
		byte[] b = Encoding.Default.GetBytes(s);
		int i;
		for (i = 0; i < b.Length && i < len - 1; i++)
			cp[i] = (sbyte)b[i];
		if (len > 0)
			cp[i] = 0;
		return(b.Length);
	}
}
