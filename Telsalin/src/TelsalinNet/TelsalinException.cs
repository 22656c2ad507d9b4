using System;

namespace TelsalinNet {
   /// <summary>
   /// An error raised in the interpreter: its error number, message, the interpreter's stack and
   /// the source line, as the interpreter reports them.
   /// </summary>
   public class TelsalinException : Exception {
      public int Error;
      private string _stack;

      public TelsalinException(int error, string msg, string stack, string source) : base(msg) {
         Error = error;
         _stack = stack;
         Source = source;
      }

      public override string StackTrace {
         get { return _stack; }
      }
   }
}
