namespace Telsalin.Compiler{
    using System;
    using System.Reflection;
    using System.Text;
    using System.IO;
    using System.Diagnostics;
    using Microsoft.CSharp;
    using System.CodeDom.Compiler;
    using System.CodeDom;
	using System.Text.RegularExpressions;
	using System.Collections;
	using TelsalinNet;

	/// <devdoc>
	///    <para>Generates APL code using a supplied CodeDom tree
	///       and compiles it.</para>
	/// </devdoc>
    public class TelsalinCodeGenerator : CodeCompiler {

		private int UsingInitted;

        private bool Is64Bit()
        {
            String codeBase = typeof(int).Assembly.CodeBase;
            return !(-1 == codeBase.IndexOf("/Framework64/"));
        }

		private UInt32 CompilerVersion;

		private int InCondition = 0;

		private int InsertedLineCount = 0;

		private UInt32 GetCompilerVersion ()
		{
			UInt32 VersionNumber;
			string	PATH = System.Environment.GetEnvironmentVariable("PATH");
			string[] dirs = PATH.Split(';');
			
			foreach (string dir in dirs)
			{
				try
				{
					FileVersionInfo FVI= FileVersionInfo.GetVersionInfo (dir + "\\" + this.CompilerName);
					VersionNumber = (UInt32)(FVI.ProductMajorPart * 65536 + FVI.ProductMinorPart);
				}
				catch (Exception)
				{
					continue;
				}
				return VersionNumber;
			}
			VersionNumber = 0;
			return VersionNumber;
		}

		/// <devdoc>
		/// Initializes a new instance of the generator and
		/// determines the version of the compiler found on the path.
		/// </devdoc>
		public TelsalinCodeGenerator() {
			CompilerVersion = GetCompilerVersion();
		}


		private static bool IsWorkspace(string file) {
			file = file.ToUpper();
			return file.EndsWith(".DWS");
		}

		/// <devdoc>
		///    Compiles the supplied <see cref='System.CodeDom.CodeCompileUnit'/>,
		///    compiling a referenced workspace file directly.
		/// </devdoc>
		protected override CompilerResults FromDom(CompilerParameters p, CodeCompileUnit e) {
			if(e is CodeSnippetCompileUnit)	{
				CodeSnippetCompileUnit csu = (CodeSnippetCompileUnit) e;
				if ( csu.LinePragma != null && IsWorkspace(csu.LinePragma.FileName) )
					return this.FromFile(p, csu.LinePragma.FileName) ;
			}
		
			return base.FromDom(p,e) ; 
			
		}


		/// <devdoc>
		///    Compiles the specified <see cref='System.CodeDom.CodeCompileUnit'/> objects.
		/// </devdoc>
		protected override CompilerResults FromDomBatch(CompilerParameters p, CodeCompileUnit[] e) {
			return base.FromDomBatch(p,e);
		}

		/// <devdoc>
		///    Generates a valid token representation of the string contained in
		///    the <paramref name='value'/> parameter.
		/// </devdoc>
		protected string QuoteSnippetStringAPLStyle(string value) {
		    char[] valAsChars = value.ToCharArray();
			
			StringBuilder b = new StringBuilder(value.Length + 5) ;
			
			int Inside = 0;
			int Last   = 0;
			
			int count  = valAsChars.Length;
			if (count == 0)
			{
				b.Append (AV.U(AV.I.Quad));
				b.Append (AV.U(AV.I.Quad));
			} 
			else if (count == 1)
			{
				b.Append(AV.U(AV.I.CircleBar));
				b.Append(AV.U(AV.I.Comma));
			}	
			
			for (int i = 0; i < count; i++)
			{
				switch (valAsChars[i])
				{
					case '\r':
						if (Inside%2 != 0)			// Inside string
						{
							b.Append(AV.U(AV.I.Quad));	// So leave it
							Inside++;
							b.Append(",");
						}
						
						b.Append(AV.Indexed(AV.I.Cr, true));	// Cr
						Last = 1;
						break;

					case '\t':
						if (Inside%2 != 0)			// Inside string
						{
							b.Append(AV.U(AV.I.Quad));	// So leave it
							Inside++;
							b.Append(",");
						}
						
						b.Append(AV.Indexed(AV.I.Tab, true));	// Tab
						Last = 1;
						break;

					case '\0':
						if (Inside%2 != 0)			// Inside string
						{
							b.Append(AV.U(AV.I.Quad));	// So leave it
							Inside++;
							b.Append(",");
						}
						
						b.Append(AV.Indexed(AV.I.Nul, true));	// NUL
						Last = 1;
						break;

					case '\n':
						if (Inside%2 != 0)			// Inside string
						{
							b.Append(AV.U(AV.I.Quad));	// So leave it
							Inside++;
							b.Append(",");
						}
						
						b.Append(AV.Indexed(AV.I.Lf, true));	// Lf
						Last = 1;
						break;

					case '\"':
					case '\'':
						if (Last != 0)
							b.Append(',');
						
						if (Inside%2 == 0)			// At start of a string 
						{
							b.Append(AV.U(AV.I.Quad));	// So has to open it
							Inside++;
						}
						
						b.Append(valAsChars[i] == '\'' ? "''" : "\"");	// A quote is doubled
						Last = 0;					// Not followed by comma
						break;

					case '\\':					// Ignore backslashes in APL strings
						if (Last != 0)
							b.Append(',');
						
						if (Inside%2 == 0)			// At start of a string 
						{
							b.Append(AV.U(AV.I.Quad));	// So has to open it
							Inside++;
						}
						
						b.Append('\\');
						Last = 0;					// Not followed by comma
						break;
						
					default:
						if (Last != 0)
							b.Append(',');
						
						if (Inside%2 == 0)			// At start of a string 
						{
							b.Append(AV.U(AV.I.Quad));	// So has to open it
							Inside++;
						}
							
						b.Append(valAsChars[i]);
						Last = 0;
						break;
				}
			}
							
			if (Inside%2 != 0)			// Was not terminated
			{
				b.Append(AV.U(AV.I.Quad));	// So has to close it
				Inside++;
			}

			if (count == 1)
				b.Append(AV.U(AV.I.QuadQuote));
							
			return b.ToString();
		}


		private string GenerateFileNames(string[] FileNames)
	    {
		    string fns = "";
		    foreach(string fn in FileNames)
		    {
			    fns += "\"";
			    fns += fn;
			    fns += "\" ";
		    }
    		
		    return fns;
	    }


		/// <devdoc>
		///    Generates a valid C# representation of the string contained in
		///    the <paramref name='value'/> parameter.
		/// </devdoc>
		private string QuoteSnippetStringVerbatimStyle(string value, bool escapeUnicode) {
		    char[] valAsChars = value.ToCharArray();
			StringBuilder b = new StringBuilder(value.Length + 5) ;

			b.Append("@\"");
			for (int i = 0; i < valAsChars.Length; i++)
			{
				if (valAsChars[i] == '\"')
					b.Append("\"\"");
				else
					b.Append(valAsChars[i]);

			}

			b.Append("\"");

			return b.ToString();
		}

		/// <devdoc>
		///    Generates a valid token representation of the string contained in
		///    the <paramref name='value'/> parameter.
		/// </devdoc>
		protected override string QuoteSnippetString(string value) {
		    return QuoteSnippetStringAPLStyle( value ) ;
		}


		
		internal void Compile(CompilerParameters options, CompilerResults results, string arguments, ref string outputFile, ref int nativeReturnValue) {
			string errorName = null;
			
			outputFile =   options.TempFiles.AddExtension("out");
			
			
			arguments +=  " /nomessages";
			
		 	arguments +=  " ";
			arguments +=  options.CompilerOptions;
		
			arguments +=  " ";
			if (!options.IncludeDebugInformation)
		 		arguments +=  " /runtime";
		
		 	arguments +=  " /t:library";

			arguments +=  " /o:";
				
			arguments +=  "\"" ;
			arguments +=  options.OutputAssembly ;
			arguments +=  "\" ";
		
			arguments +=  " /e:" ;
			arguments +=  "\"" ;
			arguments +=  outputFile ;
			arguments +=  "\" ";
			
			if (options.Win32Resource != null) {
				arguments += " /res:";
				arguments += "\"";
				arguments += options.Win32Resource;
				arguments += "\" ";
			}
			
			foreach (string reference in options.ReferencedAssemblies) {
				arguments += " /r:";
				arguments += "\"";
				arguments += reference;
				arguments += "\"";
			}
		    
			nativeReturnValue = Executor.ExecWaitWithCapture(options.UserToken, "\"" + CompilerName + "\" " + arguments, options.TempFiles, ref outputFile, ref errorName);
		}


		 /// <devdoc>
		 ///    <para>Compiles an assembly from the contents of disk files.</para>
		 /// </devdoc>
		 protected override CompilerResults FromFileBatch(CompilerParameters options, string[] fileNames)	{

			string redirectOutput = null ;
			int nativeReturnValue = 0 ;

			CompilerResults results = new CompilerResults(options.TempFiles);
			if (options.OutputAssembly == null || options.OutputAssembly.Length == 0)
				options.OutputAssembly = results.TempFiles.AddExtension( "dll", !options.GenerateInMemory ) ;
			
	        results.TempFiles.AddExtension( "pdb" ) ;
			
			string fileNamesList = GenerateFileNames( fileNames ) ;     
			
			Compile(options, results, fileNamesList, ref redirectOutput, ref nativeReturnValue);
			results.NativeCompilerReturnValue = nativeReturnValue;
					
			// Now parse the output
			// contains (x,y) : error j... : text 
			using (FileStream output = new FileStream(redirectOutput,FileMode.Open,FileAccess.Read))
			if (output.Length > 0) {
				StreamReader reader = new StreamReader(output);
				string out_line ;
				do {
					out_line = reader.ReadLine();
					if (out_line == null)
						break ;
						
					results.Output.Add(out_line);
					
					Match m = outputReg.Match(out_line);
					if (m.Success) {
						string [] blobs = out_line.Split(')');
						string [] parts;
						CompilerError error = new CompilerError();
						error.Column = 0; 
						error.IsWarning = false;
						out_line = blobs[1];
						
						blobs = blobs[0].Split('(');
						error.FileName = blobs[0];
						blobs = blobs[1].Split(',');
	                        
						error.Line = Convert.ToInt32(blobs[0]);
							 		
						parts = out_line.Split(':');
	                        
						blobs = parts[1].Split(' ');
						error.ErrorNumber = blobs[2];

						error.ErrorText = parts[2] ;
							 		
						for (int i = 3; i < parts.Length; i++)
							error.ErrorText += ":" + parts[i] ;
	                                                                
						results.Errors.Add(error);
							 		
					}
				} while(out_line != null);
			}
			
			if (!results.Errors.HasErrors && options.GenerateInMemory) {
				
				FileStream fileStream = new FileStream( options.OutputAssembly , FileMode.Open, FileAccess.Read, FileShare.Read);
					
				try {
					int length = (int)fileStream.Length;
					Byte[] buf = new Byte[length]; 
				 	fileStream.Read(buf, 0, length);
				 	results.CompiledAssembly = Assembly.Load(buf);
				} 

				finally {
					fileStream.Close();
				}
			}
			else
				results.PathToAssembly = options.OutputAssembly ;
			
			return results;
		 }

		 

		 /// <devdoc>
		 ///    Converts a <see cref='System.CodeDom.Compiler.CompilerParameters'/> to
		 ///    a string containing the command line arguments.
		 /// </devdoc>
		 protected  override string CmdArgsFromParameters(CompilerParameters options) {
		 	StringBuilder args = new StringBuilder(128);
			
			if (options.GenerateExecutable) {
				args.Append("/t:exe ");
				if (options.MainClass != null && options.MainClass.Length > 0) {
					args.Append( "/main:");
					args.Append(options.MainClass);
					args.Append(" ");
				}
			}
			else {
				//if the output is to be a dll at all - mention it on the command line
				args.Append("/t:library ");
			}

			foreach (String s in options.ReferencedAssemblies) {
				args.Append( "/R:");
				args.Append("\"");
				args.Append(s);
				args.Append("\"");
				args.Append(" ");
			}
			
			args.Append("/out:");
			args.Append("\"");
			args.Append(options.OutputAssembly);
			args.Append("\"");
			args.Append(" ");
			
			if (options.IncludeDebugInformation) {
				args.Append("/D:DEBUG ");
				args.Append("/debug+ ");
			}
			else
				args.Append("/debug- ");
			
			return args.ToString();
		}

		 ////
		 //		 CodeDom Processing
		 //
		 protected override void OutputType(CodeTypeReference typeRef) {
		    Output.Write(typeRef.BaseType);
		 }


		 protected virtual void OutputAPLExpressionList(CodeExpressionCollection ex) {
			foreach (CodeExpression e in ex) {
				if ( e != null )
					Output.Write(e) ;
				
				else
					OutputNullObject();
			}	
			Output.Write(" ");
		}

		 protected override void  GenerateArrayCreateExpression(CodeArrayCreateExpression e) {
		 	CodeExpressionCollection initializers = e.Initializers; 
		 	
			Output.Write(e.Size);
		 	
		 	AV.Write( Output , AV.I.QuadCreateInstance ) ;
		 	AV.Write( Output , AV.I.Zero ) ;
		 	
		 	if (initializers.Count > 0) {
		 		AV.Write( Output , AV.I.LeftArrow) ;
		 		OutputExpressionList(initializers, true) ;
		 	}
		 	
		 }

		 protected override void GenerateBaseReferenceExpression(
				   CodeBaseReferenceExpression e) {
			AV.Write(  Output , AV.I.QuadObject ) ;
			Output.Write("BASE");

		 }

		 protected override void GenerateCastExpression(CodeCastExpression e) {

		 	if ( 
		 		(e.TargetType.BaseType != "System.Int32") 
		 		&& (e.TargetType.BaseType != "System.Double")	
		 		&& (e.TargetType.BaseType != "System.Single")
		 		&& (e.TargetType.BaseType != "System.Boolean")
		 		&& (e.TargetType.BaseType != "System.Int16") 
		 		&& (e.TargetType.BaseType != "System.Int8")
 		 	)
		 	{
			 	AV.Write(  Output , AV.I.CircleBar ) ;
				OutputType(e.TargetType);
		 		AV.Write(  Output , " " ) ;
				AV.Write(  Output , AV.I.QuadObject ) ;
		 		AV.Write(  Output , "DR " ) ;
				GenerateExpression(e.Expression);
		 		AV.Write(  Output , AV.I.QuadQuote ) ;
		    }
		 	else
		 		GenerateExpression(e.Expression);
		 }

		 protected override void GenerateDelegateCreateExpression(
				CodeDelegateCreateExpression e) {
			AV.Write(  Output , AV.I.QuadObject ) ;
			Output.Write("OR ");
			AV.Write(  Output , AV.I.Quad ) ;
			Output.Write(e.MethodName);
			AV.Write(  Output , AV.I.Quad ) ;
		 }

		 protected override void GenerateFieldReferenceExpression(CodeFieldReferenceExpression e) {
			if ((e.TargetObject != null) && !(e.TargetObject is CodeThisReferenceExpression)) {
				GenerateExpression(e.TargetObject) ;
				Output.Write(".");
			}
			
			Output.Write(e.FieldName) ;
		 }

		 protected override void GenerateArrayIndexerExpression(CodeArrayIndexerExpression e) {

			GenerateExpression(e.TargetObject);
			Output.Write("[");
			for (int i = 0;i < e.Indices.Count;i++) {
			
				AV.Write(  Output , AV.I.QuadObject ) ;
				Output.Write("IO+");
				GenerateExpression(e.Indices[i]);
				if (i != e.Indices.Count-1) {
					AV.Write(  Output , AV.I.Semicolon ) ;
				}
			}
			Output.Write("]");
		 }

		 protected override void GenerateIndexerExpression(CodeIndexerExpression e) {
			
			GenerateExpression(e.TargetObject);
			Output.Write(".({3=");
			
			AV.Write(  Output , AV.I.QuadObject ) ;
			Output.Write("WX:Item[");
			AV.Write(  Output , AV.I.Omega ) ;
			Output.Write("] ");
			AV.Write(  Output , AV.I.RightArrow ) ;
			Output.Write(" Item ");
			AV.Write(  Output , AV.I.Omega ) ;
			Output.Write("}");

			GenerateExpression(e.Indices[0]) ;
			Output.Write(")");
		 }


		 /// <devdoc>
		 ///    Generates the code for the expressions given
		 ///    in the <paramref name='expressions'/> parameter,
		 ///    each enclosed in parentheses.
		 /// </devdoc>
		 protected override void OutputExpressionList(CodeExpressionCollection expressions, bool fNewlineBetweenItems) {
				IEnumerator en = expressions.GetEnumerator();
				
				while(en.MoveNext()) {
					Output.Write("(");
					GenerateExpression((CodeExpression)en.Current);
					Output.Write(")");
				}
		 }

		 protected override void GenerateSnippetExpression(CodeSnippetExpression e) {
			InsertedLineCount += 1 + CountLines(e.Value) ;
		 	Output.Write(e.Value);
		 		
		 }

		 private void  OutputNullObject() {
			 Output.Write("(");
			 AV.Write(  Output , AV.I.QuadObject ) ;
			 Output.Write("NS ");
			 AV.Write(  Output , AV.I.Quad ) ;
			 AV.Write(  Output , AV.I.Quad ) ;
			 Output.Write(")");
		 }
         

        protected override void GenerateMethodInvokeExpression(CodeMethodInvokeExpression e)
        {
            GenerateExpression(e.Method);

			if ( "AddWrappedFileDependencies" == e.Method.MethodName ||
				 "GetWrappedFileDependencies" == e.Method.MethodName )
			{
				AV.Write (Output, " ByRef.ToStringVector ");
				AV.Write( Output, AV.I.Membership ) ;
			}

		 	if (e.Parameters.Count == 1) { // Check for a singleton character
					
				CodeExpression exp = e.Parameters[0] ;
				if (exp.GetType() == typeof(CodePrimitiveExpression)) {
					object val = ((CodePrimitiveExpression) exp).Value ;
					
		 			if (val != null && val.GetType() == typeof(String)) {
		 			
						AV.Write(  Output , AV.I.Membership ) ;
						Output.Write(QuoteSnippetString((String) val));
						return ;
					}
				}	
			}

			OutputExpressionList(e.Parameters) ;
		}


		 protected override void GenerateDelegateInvokeExpression(CodeDelegateInvokeExpression e) {
			if (e.TargetObject != null)
				GenerateExpression(e.TargetObject) ;
			Output.Write("(");
			OutputExpressionList(e.Parameters);
			Output.Write(")");
		}

		 protected override void GenerateObjectCreateExpression(CodeObjectCreateExpression e) {
			Output.Write("(");
			AV.Write(  Output , AV.I.QuadObject ) ;
			Output.Write("new ");
			Output.Write(e.CreateType.BaseType);
			if ((e.Parameters != null) && (e.Parameters.Count > 0)) {
				Output.Write("(");
				
				// If only 1 parameter of type string quote it
				if (1 == e.Parameters.Count) {
					CodeExpression exp = e.Parameters[0] ;
					if (exp.GetType() == typeof(CodePrimitiveExpression)) {
						object val = ((CodePrimitiveExpression) exp).Value ;
						
		 				if (val != null && val.GetType() == typeof(String)) { 
		 				
							AV.Write(  Output , AV.I.Membership ) ;
						}		
					}	
				}
				
				OutputExpressionList(e.Parameters);
				Output.Write(")");
			}
			 
			Output.Write(")");

		 }

		 protected string GetNullToken()
		 {
			 StringBuilder b = new StringBuilder();
			 b.Append(AV.U(AV.I.CircleBar));
			 b.Append(AV.U(AV.I.QuadObject)); 
			 b.Append(AV.U(AV.I.Delta));
			 b.Append(AV.U(AV.I.DeltaUnderbar));
			 b.Append(AV.U(AV.I.Quad));
			 b.Append(AV.U(AV.I.Quad));
			 b.Append(AV.U(AV.I.QuadQuote)); 
			 
			 return b.ToString();
		 }

		 protected override string NullToken {
			 get {
				 return GetNullToken();
			 }
		 }

		 protected override void GenerateThisReferenceExpression(CodeThisReferenceExpression e) {
			AV.Write(  Output , AV.I.QuadObject ) ;
			AV.Write(  Output , "THIS" ) ;
		 }

		 ////
		 //		 CodeDom Processing Primitives
		 //


		 protected override void GenerateIterationStatement(CodeIterationStatement e) {
			 
			GenerateStatement(e.InitStatement);  // i = 1
			Output.WriteLine(""); 
			Output.Write(":While ");              // :While i <= 10 ...
			GenerateExpression(e.TestExpression);
			Output.WriteLine("");

			// Generate the block
			GenerateCodeStatements(e.Statements);
			
			GenerateStatement(e.IncrementStatement); // i = i + 1
			Output.WriteLine(":EndWhile");
		 }

		 protected override void GenerateThrowExceptionStatement(CodeThrowExceptionStatement e) {
            Output.Write("throw ");

            GenerateExpression(e.ToThrow);
		 }

		 protected override void GenerateComment(CodeComment e) {
 			AV.Write(  Output , AV.I.LampString);
			AV.Write(  Output , " ");
			Output.WriteLine(e.Text);
		 }

		 protected override void GenerateMethodReturnStatement(CodeMethodReturnStatement e) {
		 	// A return with no value leaves the function.
		 	if (e.Expression == null) {
		 		Output.Write(":Return");
		 		return;
		 	}
		 	AV.Write(Output, "r") ;
            AV.Write(Output, AV.I.LeftArrow);
			GenerateExpression(e.Expression);
		}


		 protected override void GenerateConditionStatement(CodeConditionStatement e) {
			 
			 InCondition = 1 ;
			 
			 Output.Write(":If ");
			 GenerateExpression(e.Condition);
			 Output.WriteLine();
			 Indent ++ ;
			 GenerateCodeStatements(e.TrueStatements);
			 Indent -- ;
			 CodeStatementCollection sc = e.FalseStatements ;
			 if (sc.Count > 0)
		 	 {
				 Output.WriteLine(":Else");
				 Indent ++ ;
				 GenerateCodeStatements( e.FalseStatements );
				 Indent -- ;
		 	 } 

			 Output.WriteLine(":EndIf");
			 
			 InCondition = 0 ;
		 }
		 

		 protected override void GenerateTryCatchFinallyStatement(
				CodeTryCatchFinallyStatement e) {
			// Not supported by the telsalin compiler.
		 }

		 protected override void GenerateAssignStatement(CodeAssignStatement e) {
			GenerateExpression(e.Left);
		 	
			AV.Write(Output, AV.I.LeftArrow);
			if (e.Left is CodeArrayIndexerExpression)
				AV.Write(  Output , AV.I.Membership );
			GenerateExpression(e.Right);
			Output.WriteLine();
		 }


		 private static int CountLines( string s)
		 {
			 char[] cs = s.ToCharArray();
			 int n = 0;
			 foreach (char c in cs)
			 {
				 if (c == '\n')
					 n++;
			 }

			 return n;
		 }


		 ////
		 //		 Generation of CodeDom Elements Executed In Context
		 //
		 
		 protected override void GenerateSnippetCompileUnit(CodeSnippetCompileUnit e) {
		 	
		 	GenerateLinePragmaStart(e.LinePragma) ;

			InsertedLineCount += 1 + CountLines( e.Value) ;
		 	Output.WriteLine(e.Value) ;
		 	
		 	GenerateLinePragmaEnd(e.LinePragma) ;
		 }

		 protected override void GenerateSnippetStatement(CodeSnippetStatement e) {
			InsertedLineCount += 1 + CountLines( e.Value) ;
		 	Output.WriteLine(e.Value);
		 }

		 protected override void GenerateVariableDeclarationStatement(CodeVariableDeclarationStatement e) {
		 	
			if (InCondition == 0) {
				AV.Write(Output, AV.I.Semicolon) ;
				this.OutputTypeNamePair(e.Type, e.Name);

				if (e.InitExpression != null) {
					AV.Write(  Output , AV.I.LeftArrow ) ;
					GenerateExpression(e.InitExpression);
					Output.WriteLine();
				}
			}
			else if (e.InitExpression != null) {
				AV.Write(Output, e.Name);
				AV.Write(Output, AV.I.LeftArrow);
				GenerateExpression(e.InitExpression);
				Output.WriteLine();
			}
		 }

		 protected override void GenerateLinePragmaStart(CodeLinePragma e) {
		 	if (e!=null) {
 			 	AV.Write(  Output , AV.I.LampString);
				Output.Write(":Pragma Line " );
				Output.Write(e.LineNumber);
				Output.Write(" ");
			 	AV.Write(Output, AV.I.Quote);
			 	Output.Write(e.FileName) ;
			 	AV.Write(Output, AV.I.Quote);
				Output.WriteLine("");
			}
		 }
		 
		 protected override void GenerateLinePragmaEnd(CodeLinePragma e) {
		 	if (e!=null) {
				Output.WriteLine();
 			 	AV.Write(  Output , AV.I.LampString);
				Output.Write(":Pragma Line End " );
				Output.Write(e.LineNumber);
				Output.Write(" (");
				Output.Write(InsertedLineCount);
				Output.Write(" inserted)");				
				Output.Write(" ");
			 	AV.Write(Output, AV.I.Quote);
			 	Output.Write(e.FileName) ;
			 	AV.WriteLine(Output, AV.I.Quote);
				InsertedLineCount = 0 ;
			}
		 }

		 private void OutputScopeString(MemberAttributes attrs)
		 {
			switch (attrs & MemberAttributes.ScopeMask) 
			{
				case MemberAttributes.Abstract:
					AV.Write(  Output , "abstract " ) ;
					break;
				case MemberAttributes.Static:
						AV.Write(  Output , "static " ) ;
						break;
				case MemberAttributes.Override:
						AV.Write(  Output , "override " ) ;
						break;
				
				case MemberAttributes.Private:
						AV.Write(  Output , "private " ) ;
						break;
						
				default:
						AV.Write(  Output , "virtual " ) ;
						break;
			}
		}

		protected override void OutputMemberScopeModifier(MemberAttributes attrs)
		{
		 	AV.Write(  Output , ":Scope ") ;
			OutputScopeString(attrs);
			
			Output.WriteLine();
		}
		
		private void OutputAccessString(MemberAttributes attrs)
		{
			switch (attrs & MemberAttributes.AccessMask) 
			{

				case MemberAttributes.Assembly:
					AV.Write(  Output , "internal " ) ;
					break;
				
				case MemberAttributes.FamilyAndAssembly:
					AV.Write(  Output , "internal " ) ;
					break;
				
				case MemberAttributes.FamilyOrAssembly:
					AV.Write(  Output , "public " ) ;
					break;
				
				case MemberAttributes.Public:
					AV.Write(  Output , "public " ) ;
					break;
				
				case MemberAttributes.Private:
					AV.Write(  Output , "private " ) ;
					break;
				
				case MemberAttributes.Family:
					AV.Write(  Output , "public " ) ;
					break;

			}
			switch (attrs & MemberAttributes.ScopeMask) 
			{
				case MemberAttributes.Abstract:
					AV.Write(  Output , "abstract " ) ;
					break;
				case MemberAttributes.Final:
						AV.Write(  Output , "final " ) ;
						break;
				
				case MemberAttributes.Static:
						AV.Write(  Output , "shared " ) ;
						break;
				case MemberAttributes.Override:
						AV.Write(  Output , "override " ) ;
						break;
				
				case MemberAttributes.Private:
						AV.Write(  Output , "private " ) ;
						break;
						
				default:
						AV.Write(  Output , "virtual " ) ;
						break;
			}
		}

		 protected override void OutputMemberAccessModifier(MemberAttributes attrs) {
			AV.Write(  Output , ":Access " ) ;
			
			OutputAccessString(attrs);
			Output.WriteLine();
		 }

		 private bool IsNumericType(string type)
		 {
			Type t = Type.GetType(type);
			
			if (t != null && (t == typeof(short) || 
			       t == typeof(int) ||
			       t == typeof(long) ||
			       t == typeof(double) ||
			       t == typeof(Boolean) ||
			       t == typeof(Byte) ||
			       t == typeof(sbyte) ))
			{
				return(true);
			}
			
		    return(false);
		 }

		 protected override void GenerateField(CodeMemberField e) {
			if (IsCurrentDelegate || IsCurrentInterface) return;
			if (IsCurrentEnum) {
				Output.Write(e.Name);
				if (e.InitExpression != null) {
					AV.Write(  Output , AV.I.LeftArrow );
					GenerateExpression(e.InitExpression);
					Output.WriteLine();
				}
				Output.WriteLine(",");
			} else {

				if (e.CustomAttributes != null) {
					OutputAttributeDeclarations(e.CustomAttributes);
				 	Output.WriteLine("");
				}
				
				AV.Write(  Output , ":Field " );
				OutputAccessString(e.Attributes);
				AV.Write(  Output , " " );
				
				AV.Write(  Output , e.Type.BaseType);
				AV.Write(  Output , " " );
				AV.Write(  Output , e.Name);
				
				if (e.InitExpression==null) {
					if (IsNumericType(e.Type.BaseType))
					{
						AV.Write(  Output , AV.I.LeftArrow ) ;
						AV.Write(  Output , AV.I.Zero ) ;
					}
				}
				else {
					AV.Write(  Output , AV.I.LeftArrow ) ;
					GenerateExpression(e.InitExpression);
				}
			}
		 }

		 protected override void GenerateSnippetMember(CodeSnippetTypeMember e) {
			InsertedLineCount += -1 + CountLines( e.Text) ;
		 	Output.Write(e.Text);
		 }


		 private void OutputLamp()
		 {
			AV.Write(  Output , AV.I.LampString);
		 }
		 
		 private void OutputCommentLine(string text)
		 {
            OutputLamp();
			Output.WriteLine(text);
		 }

		 private void OutputComment(string text)
		 {
            OutputLamp();
			Output.Write(text);
		 }
		 
		 private void OutputResultComment( string type )
		 {
			 AV.Write(  Output , ":Returns " ) ;
			 if (type != null)
			 	 Output.Write( type ) ;
			 Output.WriteLine() ;
		 }

		 private void AutoGeneratedComment()
		 {
			 Output.WriteLine() ;
			 OutputLamp();
			 Output.WriteLine(" Automatically generated function. Do not modify.");
		 }
		 
		 private void SetIOML()
		 {
		 }
		 
		 
		 private void OutputSignature(string Name, 
		                              CodeTypeReference ReturnType,
		                              CodeParameterDeclarationExpressionCollection args)
		 {
			 AV.Write(  Output , ":Signature " ) ;
			 
			 if (ReturnType != null && ReturnType.BaseType != "System.Void")
			 {
				 Output.Write(ReturnType.BaseType) ;
				 AV.Write(  Output , AV.I.LeftArrow ) ;
			 }
				 
			 Output.Write(Name) ;
			 Output.Write(' ') ;
	    	
		 	 if (args.Count > 0)
			 {
				 Boolean isFirstParameter = true;
				 foreach (CodeParameterDeclarationExpression e in args) 
				 {
					 if (!isFirstParameter)
						 AV.Write(  Output , "," ) ;
					 
					 isFirstParameter = false;
					 AV.Write(  Output , e.Type.BaseType ) ;
					 AV.Write(  Output , " " ) ;
					 AV.Write(  Output , e.Name ) ;
				 }
			 }
			 Output.WriteLine() ;
	     }
		 
		 private void GenerateFnHeader(string Name, 
		                               CodeStatementCollection lines, 
		                               CodeParameterDeclarationExpressionCollection args,
		                               MemberAttributes attrs,
		                               CodeTypeReference ReturnType)
	     {
		 	if (args.Count > 0)
				Output.Write(" args");

			// Always grab the IO and ML values at the entry point.
		 	AV.Write(  Output , AV.I.Semicolon ) ;
			AV.Write(Output, AV.I.QuadObject);
		 	Output.Write("IO");
		 	AV.Write(  Output , AV.I.Semicolon ) ;
			AV.Write(Output, AV.I.QuadObject);
		 	Output.Write("ML");
			
			// temporaries
		 	foreach (CodeStatement st in lines) {
		 	  if (st is CodeVariableDeclarationStatement) {
		 	    CodeVariableDeclarationStatement v = (CodeVariableDeclarationStatement) st ;
		 	    
		 	    AV.Write(  Output , AV.I.Semicolon ) ;
		 	    AV.Write(  Output , v.Name ) ;
			  }	
		 	}	
		 	// parameters
		 	foreach (CodeParameterDeclarationExpression par in args) {
		 		AV.Write(  Output , AV.I.Semicolon ) ;
		 		AV.Write(  Output , par.Name ) ;
		 	}	
			AutoGeneratedComment();
		 	
		 	Output.WriteLine();
		 	
			OutputSignature(Name, ReturnType, args);
			OutputMemberAccessModifier(attrs);
		 }

		 ////
		 //		 Helpers
		 //
		 
		 private void GenerateCodeStatements(CodeStatementCollection lines) {
			
		 	foreach (CodeStatement st in lines) {
				if (st is CodeVariableDeclarationStatement) {
					CodeVariableDeclarationStatement v = (CodeVariableDeclarationStatement) st ;
					if ( v.InitExpression != null )
					{
				 	   Output.Write(v.Name) ;
			 		   AV.Write(Output, AV.I.LeftArrow);
					   GenerateExpression(v.InitExpression) ;
					}
					
				}
				else {
				 	GenerateStatement(st);
				 	
				}	
			    Output.WriteLine();
	     	}
		 }

		 private void GenerateAPLParameters(CodeParameterDeclarationExpressionCollection args) {
		 	
		 	 // Now bind the args to the variables
		 	 Output.WriteLine();
		 	 SetIOML();
		 	 Output.WriteLine();
		 	 if (args.Count > 0) {
				foreach (CodeParameterDeclarationExpression par in args) {
					Output.Write(par.Name) ;
					Output.Write(' ') ; 
				}		
				
				AV.Write(  Output , AV.I.LeftArrow ) ;
			 	Output.Write("args");
			 	Output.WriteLine();
		 	 }
		 }
		
		 protected override void GenerateMethod(CodeMemberMethod e, CodeTypeDeclaration c) {
			
			AV.Write(  Output , AV.I.Lamp ) ;

			if ((e.ReturnType != null) && (e.ReturnType.BaseType!="System.Void")) {
				AV.Write(  Output , " {r}" ) ;
				AV.Write(  Output , AV.I.LeftArrow ) ;
			}
			Output.Write(e.Name);
        	GenerateFnHeader(e.Name, e.Statements, e.Parameters , e.Attributes, e.ReturnType);

			if (e.CustomAttributes != null) {
				OutputAttributeDeclarations(e.CustomAttributes);
				Output.WriteLine("");
			}
			GenerateAPLParameters(e.Parameters);
			
			GenerateCodeStatements(e.Statements);
			AV.WriteLine(  Output , AV.I.Lamp ) ;

			Output.WriteLine();
		 }


		 private void GenerateGetMethod(CodeMemberProperty e, CodeTypeDeclaration c) {
			
			AV.Write(  Output , AV.I.Lamp ) ;
			AV.Write(  Output , " r" ) ;
			AV.Write(  Output , AV.I.LeftArrow ) ;
			Output.Write("get_");
			
			Output.Write(e.Name);
			GenerateFnHeader("get_" + e.Name, e.GetStatements, e.Parameters, e.Attributes, e.Type);
			
			AV.Write(  Output , ":Implements PropertyGet " ) ;
			AV.Write(  Output , e.Name) ;
			Output.WriteLine();
			
			if (e.CustomAttributes != null) {
				OutputAttributeDeclarations(e.CustomAttributes);
				Output.WriteLine("");
			}
			
			GenerateAPLParameters(e.Parameters);

			GenerateCodeStatements(e.GetStatements);
			
			AV.WriteLine(  Output , AV.I.Lamp ) ;

			Output.WriteLine();
		 }

		 private void GenerateSetMethod(CodeMemberProperty e, CodeTypeDeclaration c) {

 			AV.Write(  Output , AV.I.Lamp ) ;
			
			Output.Write("set_");
			Output.Write(e.Name);
			
			CodeParameterDeclarationExpressionCollection p = new CodeParameterDeclarationExpressionCollection();
			
			CodeParameterDeclarationExpression value= new CodeParameterDeclarationExpression(e.Type, "value");
			p.Add(value);
			
				foreach (CodeParameterDeclarationExpression par in e.Parameters) 
					p.Add(par);
				
					
			GenerateFnHeader("set_" + e.Name, e.SetStatements, p, e.Attributes, null);
         	
		 	AV.Write(  Output , ":Implements PropertySet " ) ;
		 	AV.Write(  Output , e.Name) ;
			Output.WriteLine();
			
			if (e.CustomAttributes != null) {
				OutputAttributeDeclarations(e.CustomAttributes);
				Output.WriteLine("");
			}		 
	
			GenerateAPLParameters(p);
			Output.Write("value");
			AV.Write(  Output , AV.I.LeftArrow ) ;
			Output.WriteLine("args.NewValue");
			GenerateCodeStatements(e.SetStatements);

			AV.WriteLine(  Output , AV.I.Lamp ) ;
			Output.WriteLine();

		 }
		 
		 protected void OutputThis() {
		 	AV.Write(  Output , AV.I.Lamp ) ;
		 	AV.Write(  Output , " r" ) ;
		 	AV.Write(  Output , AV.I.LeftArrow ) ;
		 	Output.WriteLine("this");
		 	
		 	AutoGeneratedComment();
		 	AV.Write(  Output , " r" ) ;
		 	AV.Write(  Output , AV.I.LeftArrow ) ;
		 	
		 	AV.Write(  Output , "((" ) ;
		 	AV.Write(  Output , AV.I.QuadObject ) ;
		 	AV.Write(  Output , "NS" ) ;
		 	AV.Write(  Output , AV.I.Quad ) ;
		 	AV.Write(  Output , AV.I.Quad ) ;
		 	AV.Write(  Output , ").##)" ) ;
		 	
		 	Output.WriteLine();
		 	AV.WriteLine(  Output , AV.I.Lamp ) ;
		 	
		 	Output.WriteLine();
		 }
		 
		 protected override void GenerateProperty(CodeMemberProperty e, CodeTypeDeclaration c) {
			if (!IsCurrentClass && !IsCurrentStruct && !IsCurrentInterface) return;

			if (e.CustomAttributes != null) {
				OutputAttributeDeclarations(e.CustomAttributes);
				Output.WriteLine("");
			}

		 	if (e.HasGet)
				GenerateGetMethod(e, c);

		 	if (e.HasSet)
		 		GenerateSetMethod(e, c);
				
		 }

	
		 protected override void GenerateConstructor(CodeConstructor e, CodeTypeDeclaration c) {
			if (!IsCurrentClass && !IsCurrentStruct) return; 
 			
 			AV.Write(  Output , AV.I.Lamp ) ;
 			
			Output.Write("Constructor");
			GenerateFnHeader("Constructor", e.Statements, e.Parameters, e.Attributes, e.ReturnType);
			AV.WriteLine(  Output , ":Access Public Instance") ;
            AV.Write(  Output , ":Implements Constructor") ;
			Output.Write(" :Base");
			AV.Write(  Output , " ") ;
			
			if (e.BaseConstructorArgs.Count > 0) {
				OutputExpressionList(e.BaseConstructorArgs);
			}
			
			Output.WriteLine();
			
			GenerateAPLParameters(e.Parameters);

			GenerateCodeStatements(e.Statements);
			
			AV.WriteLine(  Output , AV.I.Lamp ) ;

			Output.WriteLine();
		 }
		 
		 protected override void GenerateTypeConstructor(CodeTypeConstructor e) {
			if (!IsCurrentClass && !IsCurrentStruct) return;
			
			AV.Write(  Output , AV.I.Lamp ) ;
			
			Output.Write("ClassConstructor");
			GenerateFnHeader("ClassConstructor", e.Statements, e.Parameters, e.Attributes, e.ReturnType);

			AV.Write(  Output , ":Access ClassConstructor" ) ;
			Output.WriteLine();
			
			GenerateAPLParameters(e.Parameters);

			GenerateCodeStatements(e.Statements);
			
			AV.WriteLine(  Output , AV.I.Lamp ) ;

			Output.WriteLine();
		 }
		
		 protected override void GenerateTypeStart(CodeTypeDeclaration e) {

			if (e.CustomAttributes != null) {
				OutputAttributeDeclarations(e.CustomAttributes);
				Output.WriteLine("");
			 }
			 
			 if (IsCurrentDelegate) {
				switch (e.TypeAttributes & TypeAttributes.VisibilityMask) {
					case TypeAttributes.Public:                                           
						Output.Write("public ");                                          
						break;                                                            
					case TypeAttributes.NotPublic:                                        
						break;
				}
				CodeTypeDelegate delegateType = (CodeTypeDelegate)e;					
				Output.Write("delegate ");
				OutputType(delegateType.ReturnType);
				Output.Write(" ");
				Output.Write(e.Name);
				Output.Write("(");
				OutputParameters(delegateType.Parameters);
				Output.WriteLine(");");
			 }
			 else {
				Output.Write(":Class " );
				Output.Write(e.Name);
				for (int i = 0; i < e.BaseTypes.Count; i++) {
					Output.Write((i == 0) ? " : " : " , ");
					OutputType(e.BaseTypes[i]);
				}
				
				Output.WriteLine();
			 	Output.WriteLine(":Access public");
			 }
		 }

		 protected override void GenerateTypeEnd(CodeTypeDeclaration e) {
			Output.WriteLine(":EndClass ") ;
		 }

		 private void AddUsing(string what) {
		 	Output.Write(":Using ");
			Output.WriteLine(what);
		 }
		 
		 private int InitUsing() {
            AddUsing(","); // needed to add comma namespace (quirky!)
			AddUsing("System");
			AddUsing("Telsalin");
   		    		    
			return 1 ;   // sets UsingInitted to true
		}
		 

		 protected override void GenerateNamespaceStart(CodeNamespace e) {
		 	
		 	OutputCommentLine("------------------------------------------------------------------------------");
		 	OutputCommentLine(" <autogenerated>");
		 	OutputCommentLine("     This class was generated by the Telsalin code generator.");
		 	OutputCommentLine("     Runtime Version: " + Environment.Version.ToString());
		 	OutputCommentLine("");
			OutputCommentLine("     Changes to this file may cause incorrect behavior and will be lost if ");
			OutputCommentLine("     the code is regenerated.");
		 	OutputCommentLine(" </autogenerated>");
			OutputCommentLine("------------------------------------------------------------------------------");

		 	Output.WriteLine("");
		 	
		 	// Note that we cannot now generate on-the-fly :USing directives since we must
		 	// have all the imports done before we enter the definition of the namespace itself.
		 	// To handle this we need to keep track of whether or not we have initted and
		 	// inflight imports ...
			UsingInitted = 0 ;
		 	
		 	if (e.Name != null && e.Name.Length > 0) {
		 		AV.Write(  Output , ":Namespace " ) ;
		    	Output.WriteLine(e.Name);
		 	}
		 }
		 
		 protected override void GenerateNamespaceEnd(CodeNamespace e) {
		 	if (e.Name != null && e.Name.Length > 0) {
				Output.WriteLine(":EndNamespace");
		 	}
		 	
		 }

		 protected override void GenerateNamespaceImport(CodeNamespaceImport e) {
			if (UsingInitted == 0)
				UsingInitted = InitUsing();
			
			AddUsing(e.Namespace) ;
		 }
		 
		 protected override bool IsValidIdentifier(string value) {
			return true;
		 }

		 ////
		 //		 Internal Helpers
		 //
		 
		 protected override void ProcessCompilerOutputLine(CompilerResults rslt, string s) {
		 }

		 //
		 //		 Code Expressions Generation 
		 //

		 protected override void GeneratePropertyReferenceExpression( CodePropertyReferenceExpression e )
		 {
		 	if ((e.TargetObject != null) && !(e.TargetObject is CodeThisReferenceExpression)) {
		 		GenerateExpression(e.TargetObject) ;
		 		Output.Write(".");
		 	}

		 	Output.Write(e.PropertyName) ;
		 }
		 
		 
		 protected override void GenerateAttachEventStatement(CodeAttachEventStatement ex)
		 {
			GenerateExpression(ex.Event) ;
			AV.Write(Output, AV.I.LeftArrow);
			GenerateExpression(ex.Listener);
		 }
		
		 protected override void GenerateRemoveEventStatement(CodeRemoveEventStatement ex)
		 {
		 	AV.Write(  Output , AV.I.LampString);
			Output.Write(ex.ToString());
		 }
		
		
		 protected override void GenerateEvent(CodeMemberEvent e, CodeTypeDeclaration cls)
		 {
		 	AV.Write(  Output , AV.I.LampString);
		 	Output.Write(e.ToString());
		 }

		 protected override string FileExtension { get { return ".apl"; } }
		 
		 protected override string CompilerName { get {
			 if (Is64Bit())
	             return "dyalogc64.exe";
			 else
			     return "dyalogc.exe";
		 }}

		 protected override void GeneratePrimitiveExpression(CodePrimitiveExpression e) {
			if (e.Value == null) {
				Output.Write(this.GetNullToken());
				return ;
			}
			
			if (e.Value is String) {
				Output.Write(this.QuoteSnippetString((string)e.Value));
				return ;
			}
			
			if (e.Value is Int16) { 
				Output.Write(e.Value.ToString());
				return ;
			}
			
			if (e.Value is Int32) { 
				Output.Write(e.Value.ToString());
				return ;
			}

			if (e.Value is Int64) { 
				Output.Write(e.Value.ToString());
				return ;
			}

			if (e.Value is Boolean) { 
				if ((Boolean)e.Value == true)
				  	Output.Write("1");    
				else
				  	Output.Write("0");    
				return ;
			}

			Output.Write(e.Value.ToString());

		 }
		 
		 protected override void GenerateArgumentReferenceExpression (CodeArgumentReferenceExpression e) {
            Output.Write(e.ParameterName);
		 }
		 
		 protected override void GenerateVariableReferenceExpression(CodeVariableReferenceExpression e) {
		 	Output.Write(e.VariableName) ;
		 }
		 
		 protected override void GenerateMethodReferenceExpression(CodeMethodReferenceExpression e) {
		 	if ((e.TargetObject != null) && !(e.TargetObject is CodeThisReferenceExpression)) {
		 		GenerateExpression(e.TargetObject) ;
		 		Output.Write(".");
		 	}
		 	Output.Write(e.MethodName) ;
		 }
		 
		 protected override void GenerateEventReferenceExpression(CodeEventReferenceExpression e) {
			GenerateExpression(e.TargetObject);
			Output.Write(".on");
			Output.Write(e.EventName);
		 }
		 
		 protected override void GeneratePropertySetValueReferenceExpression(CodePropertySetValueReferenceExpression e) {
			Output.Write("value");
		 }
		

		 protected override void GenerateExpressionStatement(CodeExpressionStatement e) {
			GenerateExpression(e.Expression);
		 }


		 
		 protected override void GenerateGotoStatement(CodeGotoStatement e) {
			OutputComment(e.ToString());
      	 }
         protected override void GenerateLabeledStatement(CodeLabeledStatement e) {
			OutputComment(e.ToString());
        }
		
	    protected override void GenerateEntryPointMethod(CodeEntryPointMethod m, CodeTypeDeclaration t) {
			OutputComment(m.ToString());
		}

		protected override void GenerateAttributeDeclarationsStart(CodeAttributeDeclarationCollection e) {
			OutputComment(e.ToString());
        }
        protected override void GenerateAttributeDeclarationsEnd(CodeAttributeDeclarationCollection e) {
			OutputComment(e.ToString());
        }


		protected override string CreateEscapedIdentifier(string e) {
            return e;
        }


		protected override string CreateValidIdentifier(string e) {
			return e;
        }
               

		protected override string GetTypeOutput(CodeTypeReference  e) {
			return e.BaseType;
        }



        protected override void GenerateTypeOfExpression(CodeTypeOfExpression e) {
			Output.Write("(");
			Output.Write(GetTypeOutput(e.Type));
			Output.Write(")");
        }
        
		protected override bool Supports(GeneratorSupport s)
		{
			return true;
		}

		/// <devdoc>
		/// Generates the given binary operator expression.
		/// </devdoc>
		protected override void GenerateBinaryOperatorExpression(CodeBinaryOperatorExpression e) {
			Output.Write("(");
			GenerateExpression(e.Left);
			switch(e.Operator) {
				case CodeBinaryOperatorType.Add: 
                    AV.Write(Output, AV.I.Plus);
					break;
				case CodeBinaryOperatorType.Assign:
                    AV.Write(Output, AV.I.LeftArrow);
					break;
				case CodeBinaryOperatorType.BitwiseAnd:
                    AV.Write(Output, AV.I.Caret);
					break;
				case CodeBinaryOperatorType.BitwiseOr:
                    AV.Write(Output, AV.I.Or);
					break;
				case CodeBinaryOperatorType.BooleanAnd:
                    AV.Write(Output, AV.I.And);
					break;
				case CodeBinaryOperatorType.BooleanOr:
                    AV.Write(Output, AV.I.Or);
					break;
				case CodeBinaryOperatorType.Divide:
                    AV.Write(Output, AV.I.Divide);
					break;
				case CodeBinaryOperatorType.GreaterThan:
                    AV.Write(Output, AV.I.RightAngle);
					break;
				case CodeBinaryOperatorType.GreaterThanOrEqual:
                    AV.Write(Output, AV.I.GreaterOrEqual);
					break;
				case CodeBinaryOperatorType.IdentityEquality:
                    AV.Write(Output, AV.I.Equal);
					break;
				case CodeBinaryOperatorType.IdentityInequality:
                    AV.Write(Output, AV.I.NotEqual);
					break;
				case CodeBinaryOperatorType.LessThan:
                    AV.Write(Output, AV.I.LeftAngle);
					break;
				case CodeBinaryOperatorType.LessThanOrEqual:
                    AV.Write(Output, AV.I.LessOrEqual);
					break;
				case CodeBinaryOperatorType.Modulus:
                    AV.Write(Output, AV.I.Residue);
					break;
				case CodeBinaryOperatorType.Multiply:
                    AV.Write(Output, AV.I.Times);
					break;
				case CodeBinaryOperatorType.Subtract:
                    AV.Write(Output, AV.I.Minus);
					break;
				case CodeBinaryOperatorType.ValueEquality:
                    AV.Write(Output, AV.I.Equal);
					break;
			}
			GenerateExpression(e.Right);
			Output.Write(")");
		}
		private static Regex outputReg = new Regex(": error");
	}
}
