// Part of the interpreter stand-in: the interpreter's record of the .NET types the bridge tells it
// of (MetadataReader), each by its full name and its assembly's name.
using System.Collections.Generic;

namespace Stubs {
   public unsafe partial class Interpreter {
      /// <summary>
      /// The types told of, in order: full name and assembly name.
      /// </summary>
      public readonly List<KeyValuePair<string, string>> Types = new List<KeyValuePair<string, string>>();

      void AddType(ushort* name, int nameLength, ushort* assembly, int assemblyLength) {
         lock (Types)
            Types.Add(new KeyValuePair<string, string>(new string((char*)name, 0, nameLength), new string((char*)assembly, 0, assemblyLength)));
      }
   }
}
