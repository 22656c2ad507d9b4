/*
 * Exception for by-reference arguments; the parameterless form supplies a fixed message.
 */
using System;


namespace Telsalin {
   public class ByRefException : System.Exception {

      public ByRefException(string msg):base(msg) {
      }

      public ByRefException():base("The by-reference argument cannot be handled.") {
      }
   }
}
