/*
 * Exercises the Module1 routines that add an APL compiler entry to the machine.config of each
 * installed .NET version folder. Each test builds an install tree under its own temporary
 * directory and points TELSALIN_REGISTRY at a folder whose path follows the .NETFramework key,
 * with an InstallRoot file naming the Framework folder, and Module1 finds the version folders from
 * there. Dispose clears the variable and deletes the directory. Results are checked by counting
 * elements that the Apl XPath selects.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Xunit;

public unsafe class InstallerTests : IDisposable {
   /// <summary>
   /// xUnit makes a new instance for each test, so the Guid gives every test a separate tree.
   /// </summary>
   readonly string dir = Path.Combine(Path.GetTempPath(), "telsalin-install-" + Guid.NewGuid().ToString("N"));

   // A settings store whose install root names dir/Microsoft.NET/Framework/, and a machine.config
   // for each version folder given, as "Framework/v4.0.30319".
   string[] Install(string xml, params string[] versions) {
      string key = Path.Combine(dir, "registry", "HKEY_LOCAL_MACHINE", "SOFTWARE", "Microsoft", ".NETFramework");
      Directory.CreateDirectory(key);
      // Only the 32-bit Framework folder is named as the root, and the 64-bit tests put their
      // configs beside it under Framework64, so the 64-bit lookup must reach that folder from this
      // same root.
      File.WriteAllText(Path.Combine(key, "InstallRoot"), Path.Combine(dir, "Microsoft.NET", "Framework") + "/");
      // The variable belongs to the whole process, which is why Dispose sets it back to null.
      Environment.SetEnvironmentVariable("TELSALIN_REGISTRY", Path.Combine(dir, "registry"));
      return Array.ConvertAll(versions, v => {
         string config = Path.Combine(dir, "Microsoft.NET", v, "Config");
         Directory.CreateDirectory(config);
         File.WriteAllText(Path.Combine(config, "machine.config"), xml);
         return Path.Combine(config, "machine.config");
      });
   }

   /// <summary>
   /// Selects only compiler elements whose language is APL, so a count of 1 means the entry is
   /// present exactly once.
   /// </summary>
   const string Apl = "/configuration/system.codedom/compilers/compiler[@language='APL']";

   static XmlDocument Doc(string file) {
      XmlDocument d = new XmlDocument();
      d.Load(file);
      return d;
   }

   public void Dispose() {
      Environment.SetEnvironmentVariable("TELSALIN_REGISTRY", null);
      if (Directory.Exists(dir))
         Directory.Delete(dir, true);
   }

   [Fact]
   public void AddAPLSupportRegistersTheProviderOnceInEachVersion() {
      string[] files = Install("<configuration/>", "Framework/v2.0.50727", "Framework/v4.0.30319");
      // AddAPLSupport returns 1 when it succeeds. A second call must leave the v4 file exactly as
      // it was, so the entry is never added twice.
      Assert.Equal(1, Module1.AddAPLSupport(null));
      string first = File.ReadAllText(files[1]);
      Assert.Equal(1, Module1.AddAPLSupport(null));
      Assert.Equal(first, File.ReadAllText(files[1]));
      foreach (string f in files)
         Assert.Equal(1, Doc(f).SelectNodes(Apl).Count);
      XmlElement e = (XmlElement)Doc(files[0]).SelectSingleNode(Apl);
      Assert.Equal(".apl", e.GetAttribute("extension"));
      // The type attribute must name a provider that can be loaded and that generates code, shown
      // by generating a call and finding its name and argument in the text.
      CodeDomProvider provider = (CodeDomProvider)Activator.CreateInstance(Type.GetType(e.GetAttribute("type"), true));
      StringWriter w = new StringWriter();
      provider.GenerateCodeFromExpression(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("x"), "Add", new CodePrimitiveExpression(42)), w, new CodeGeneratorOptions());
      Assert.Contains("Add", w.ToString());
      Assert.Contains("42", w.ToString());
   }

   [Fact]
   public void TheEntryJoinsOtherCompilers() {
      string[] files = Install("<configuration><system.codedom><compilers><!-- c# --><compiler language=\"c#;cs\" extension=\".cs\" type=\"Microsoft.CSharp.CSharpCodeProvider, System\"/></compilers></system.codedom></configuration>", "Framework/v4.0.30319");
      // The existing C# compiler element and the comment before it are kept, and the APL entry
      // joins them, giving two compiler elements.
      Module1.AddSupportToConfigFile(files[0], 1);
      Assert.Equal(2, Doc(files[0]).SelectNodes("//compiler").Count);
      Assert.Equal(1, Doc(files[0]).SelectNodes(Apl).Count);
   }

   [Fact]
   public void The64BitEntryTakesFramework64AndOnlyVersionFoldersWithAConfig() {
      string[] files = Install("<configuration/>", "Framework/v4.0.30319", "Framework64/v4.0.30319", "Framework64/v2.0.50727");
      // A version folder with no Config/machine.config and the Setup folder, which does have one,
      // are both left out of the found list.
      Directory.CreateDirectory(Path.Combine(dir, "Microsoft.NET", "Framework64", "v3.5"));
      Directory.CreateDirectory(Path.Combine(dir, "Microsoft.NET", "Framework64", "Setup", "Config"));
      File.WriteAllText(Path.Combine(dir, "Microsoft.NET", "Framework64", "Setup", "Config", "machine.config"), "<configuration/>");
      string[] found = Array.ConvertAll(Module1.GetInstalledConfigFiles(1), f => f.FullName);
      // Sorted ordinally, the v2.0 path comes before the v4.0 path, so the expected order is
      // files[2] and then files[1].
      Array.Sort(found, StringComparer.Ordinal);
      Assert.Equal(new[] { files[2], files[1] }, found);
      // AddAPLSupport64 writes only to Framework64 configs, and the 32-bit file stays without an
      // entry.
      Assert.Equal(1, Module1.AddAPLSupport64(null));
      Assert.Equal(0, Doc(files[0]).SelectNodes(Apl).Count);
      Assert.Equal(1, Doc(files[1]).SelectNodes(Apl).Count);
   }

   [Fact]
   public void WithoutAnInstallRootOrWithABadConfigTheInstallFails() {
      // With no settings store the install returns 0, and with a machine.config that is not XML it
      // also returns 0 instead of throwing.
      Environment.SetEnvironmentVariable("TELSALIN_REGISTRY", null);
      Assert.Equal(0, Module1.AddAPLSupport(null));
      Install("not xml", "Framework/v4.0.30319");
      Assert.Equal(0, Module1.AddAPLSupport(null));
      // Once the InstallRoot value is removed, GetInstalledConfigFiles throws IOException instead
      // of returning an empty list.
      File.Delete(Path.Combine(dir, "registry", "HKEY_LOCAL_MACHINE", "SOFTWARE", "Microsoft", ".NETFramework", "InstallRoot"));
      Assert.Throws<IOException>(() => Module1.GetInstalledConfigFiles(0));
   }

   [Fact]
   public void GetNetConfigFileFillsTheBufferAndTellsTheLength() {
      // GetNetConfigFile writes the runtime's machine.config path into the buffer with a
      // terminating zero and returns the full path length in every case. With a 5-byte buffer only
      // 4 characters and the terminator fit.
      string path = RuntimeEnvironment.SystemConfigurationFile;
      sbyte* buf = stackalloc sbyte[512];
      Assert.Equal(path.Length, Module1.GetNetConfigFile(buf, 512));
      Assert.Equal(path, new string(buf));
      Assert.Equal(path.Length, Module1.GetNetConfigFile(buf, 5));
      Assert.Equal(path.Substring(0, 4), new string(buf));
   }
}
