// Stands in for System.CodeDom.Compiler.Executor as it works on Windows (Mono's takes the whole
// command line as the program's name). Compiled into TelsalinCompiler.dll, in the generator's
// namespace, so that the generator's call binds to it.
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;

namespace Telsalin.Compiler {
	internal static class Executor {

		/// <summary>
		/// Runs cmd, whose first, quoted word is the program and the rest its arguments, and waits
		/// for it. Its output goes to the file outputName and its errors to errorName (temporary
		/// files, made when not given); the files are made before the program starts, so what it
		/// writes to them itself stays, and its output follows. Returns its exit code.
		/// </summary>
		internal static int ExecWaitWithCapture(IntPtr userToken, string cmd, TempFileCollection tempFiles, ref string outputName, ref string errorName) {
			if (string.IsNullOrEmpty(outputName))
				outputName = tempFiles.AddExtension("out");
			if (string.IsNullOrEmpty(errorName))
				errorName = tempFiles.AddExtension("err");
			File.WriteAllText(outputName, "");
			File.WriteAllText(errorName, "");
			int end = cmd.IndexOf('"', 1);
			ProcessStartInfo psi = new ProcessStartInfo(cmd.Substring(1, end - 1), cmd.Substring(end + 1));
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			using (Process p = Process.Start(psi)) {
				var errors = p.StandardError.ReadToEndAsync();
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				File.AppendAllText(outputName, output);
				File.AppendAllText(errorName, errors.Result);
				return p.ExitCode;
			}
		}
	}
}
