/*
 * Supplies a CodeDom provider for apl source files that routes compiling, code generation and
 * member output through one TelsalinCodeGenerator.
 */
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;

namespace Telsalin.Compiler
{
	public class TelsalinCodeProvider : CodeDomProvider
	{
		TelsalinCodeGenerator generator;
		
		public TelsalinCodeProvider()
		{
			generator=new TelsalinCodeGenerator();
		}

		public override string FileExtension
		{ get { return "apl"; } }

		/// <summary>
		/// Returns the same generator instance that CreateGenerator returns, not a new object on
		/// each call.
		/// </summary>
		public override ICodeCompiler CreateCompiler() { return generator; }

		public override ICodeGenerator CreateGenerator() { return generator; }

		public override void GenerateCodeFromMember(CodeTypeMember member, TextWriter writer, CodeGeneratorOptions options)
		{ generator.GenerateCodeFromMember(member, writer, options); }
	}
}
