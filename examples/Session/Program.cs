// The host's part: starts the interpreter stand-in, starts the bridge through InitBridge and its
// entry table, and runs a short session, printing what comes back.
using System;
using Stubs;

unsafe static class Program {
   static Interpreter apl = new Interpreter();

   /// <summary>
   /// Prints a handle as its number and the object the bridge saved under it, or "null" for no
   /// handle.
   /// </summary>
   static string Show(void* h) {
      return h == null ? "null" : "handle " + (uint)h + " (" + Module1.GetSavedObject(h) + ")";
   }

   static int Main() {
      // Start must come first: Entry reads the table address that InitBridge returns, and the
      // Unicode table is sent before any other call.
      Console.WriteLine("InitBridge: entry table at 0x" + apl.Start().ToString("x"));
      // The result is the handle of an array of the loaded assemblies, so it is cast to object[]
      // before joining.
      void* ass = apl.Entry<del_LoadAssemblies>("LoadAssemblies")(ref *apl.Block, null, null, Interpreter.Str("mscorlib.dll"));
      Console.WriteLine("LoadAssemblies mscorlib.dll: " + string.Join(", ", (object[])Module1.GetSavedObject(ass)));

      void* t = apl.Entry<del_GetTypeOf>("GetTypeOf")(ref *apl.Block, null, Interpreter.Str("System.Text.StringBuilder"));
      Console.WriteLine("GetTypeOf System.Text.StringBuilder: " + Show(t));

      void* h = null;
      // IsType returns a found flag and writes the type's handle through &h; the second call
      // passes null because no handle is wanted back.
      int found = apl.Entry<del_IsType>("IsType")(ref *apl.Block, ass, Interpreter.Str("System.Text.StringBuilder"), &h);
      Console.WriteLine("IsType System.Text.StringBuilder: " + found + ", " + Show(h));
      Console.WriteLine("IsType No.Such.Type: " + apl.Entry<del_IsType>("IsType")(ref *apl.Block, ass, Interpreter.Str("No.Such.Type"), null));

      del_Equality equality = apl.Entry<del_Equality>("Equality");
      Console.WriteLine("Equality of the two handles: " + equality(ref *apl.Block, t, h));
      // The duplicate is a separate handle, checked against t for equality.
      void* dup = apl.Entry<del_DupHandle>("DupHandle")(ref *apl.Block, t);
      Console.WriteLine("DupHandle: " + Show(dup) + ", equal: " + equality(ref *apl.Block, t, dup));

      void* e = apl.Entry<del_CreateException>("CreateException")(ref *apl.Block, Interpreter.Local(Interpreter.Make("\u2375\u2190\u2373 10")));
      Console.WriteLine("CreateException from a character pocket: " + ((Exception)Module1.GetSavedObject(e)).Message);

      void* sb = apl.Entry<del_Load>("Load")(ref *apl.Block, ass, Interpreter.Str("System.Text.StringBuilder"), null, Interpreter.Local(Interpreter.Make("Hello")));
      int syn;
      void* append = null, length = null;
      // IsMember writes the handle of the Append member into append, and CallMethod uses that
      // handle. If both appends succeed the text is "Hello, world 42", so Length reads 15.
      apl.Entry<del_IsMember>("IsMember")(ref *apl.Block, sb, null, Interpreter.Str("Append"), &syn, &append, 0);
      apl.Entry<del_CallMethod>("CallMethod")(ref *apl.Block, sb, append, Interpreter.Local(Interpreter.Make(", world ")), 0);
      apl.Entry<del_CallMethod>("CallMethod")(ref *apl.Block, sb, append, Interpreter.Local(Interpreter.Make(42)), 0);
      apl.Entry<del_IsMember>("IsMember")(ref *apl.Block, sb, null, Interpreter.Str("Length"), &syn, &length, 0);
      // The LOCALP starts empty and receives the pocket that GetProperty returns.
      LOCALP* lp = Interpreter.Local(null);
      apl.Entry<del_GetProperty>("GetProperty")(ref *apl.Block, sb, length, lp);
      Console.WriteLine("Load StringBuilder 'Hello', Append, Length: " + Show(sb) + ", " + Interpreter.Read(lp->lp));
      // Setting Length to 12 cuts the text to "Hello, world".
      apl.Entry<del_SetProperty>("SetProperty")(ref *apl.Block, sb, length, Interpreter.Local(Interpreter.Make(12)), 0);
      Console.WriteLine("SetProperty Length 12: " + Show(sb));

      del_Destroy destroy = apl.Entry<del_Destroy>("Destroy");
      Console.WriteLine("Destroy: " + destroy(t, 0) + " " + destroy(h, 0) + " " + destroy(e, 0));
      // Checked after t is destroyed, to see whether its duplicate is still held.
      Console.WriteLine("InUse of the duplicate: " + apl.Entry<del_InUse>("InUse")(dup));
      destroy(dup, 0);
      Console.WriteLine("BridgeStop: " + apl.Entry<del_BridgeStop>("BridgeStop")(ref *apl.Block));

      Interpreter isolated = new Interpreter();
      // With a domain name, InitBridge makes an AppDomain and returns its handle, which Domain
      // keeps for the lookup and for BinAppDomain.
      isolated.Start("session");
      Console.WriteLine("InitBridge in a domain: " + ((AppDomain)Module1.GetSavedObject(isolated.Domain)).FriendlyName);
      void* d = isolated.Domain;
      Console.WriteLine("BinAppDomain: " + Module1.BinAppDomain((int*)isolated.Block, &d));
      return 0;
   }
}
