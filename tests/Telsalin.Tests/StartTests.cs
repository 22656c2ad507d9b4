/*
 * Starts an Interpreter, looks up bridge entries by name and calls them with the interpreter block
 * passed by reference. The tests check object handles, type lookup, exception text, and the
 * creation and unloading of an AppDomain. Handles come from Module1.SaveObject or from the
 * entries, and Module1.GetSavedObject turns them back into objects.
 */
using System;
using System.Reflection;
using Stubs;
using Xunit;

public unsafe class StartTests {
   [Fact]
   public void EntriesAreCallableThroughTheTable() {
      Interpreter apl = new Interpreter();
      Assert.NotEqual(0, apl.Start());
      void* ass = Module1.SaveObject(new Assembly[] { typeof(string).Assembly });
      void* h = null;
      del_IsType isType = apl.Entry<del_IsType>("IsType");
      // An unknown type name gives 0 and leaves the handle null, while a known name gives 1 and
      // fills the handle in.
      Assert.Equal(0, isType(ref *apl.Block, ass, Interpreter.Str("No.Such.Type"), &h));
      Assert.True(h == null);
      Assert.Equal(1, isType(ref *apl.Block, ass, Interpreter.Str("System.String"), &h));
      void* t = apl.Entry<del_GetTypeOf>("GetTypeOf")(ref *apl.Block, null, Interpreter.Str("System.String"));
      Assert.Equal(typeof(string), Module1.GetSavedObject(t));
      del_Equality eq = apl.Entry<del_Equality>("Equality");
      Assert.Equal(1, eq(ref *apl.Block, h, t));
      // DupHandle returns a new handle to the same object, so destroying the original leaves the
      // copy in use and still resolving to String.
      void* dup = apl.Entry<del_DupHandle>("DupHandle")(ref *apl.Block, t);
      Assert.NotEqual((IntPtr)t, (IntPtr)dup);
      Assert.Equal(1, eq(ref *apl.Block, dup, t));
      del_InUse inUse = apl.Entry<del_InUse>("InUse");
      del_Destroy destroy = apl.Entry<del_Destroy>("Destroy");
      Assert.Equal(1, destroy(t, 0));
      Assert.Equal(1, inUse(dup));
      Assert.Equal(typeof(string), Module1.GetSavedObject(dup));
      Assert.Equal(1, destroy(dup, 0));
      Assert.Equal(1, apl.Entry<del_BridgeStop>("BridgeStop")(ref *apl.Block));
   }

   [Fact]
   public void TheCharacterTableTurnsPocketsIntoText() {
      Interpreter apl = new Interpreter();
      apl.Start();
      string s = "\u2375\u2190\u2373 A";
      Pocket* p = Interpreter.Make(s);
      // CreateException turns the pocket's characters into text through the interpreter's
      // character table, so the APL symbols come back unchanged in the message.
      void* e = apl.Entry<del_CreateException>("CreateException")(ref *apl.Block, Interpreter.Local(p));
      Assert.Equal(s, ((Exception)Module1.GetSavedObject(e)).Message);
   }

   [Fact]
   public void ADomainIsMadeForANameAndUnloaded() {
      Interpreter apl = new Interpreter();
      Assert.NotEqual(0, apl.Start("session"));
      AppDomain ad = (AppDomain)Module1.GetSavedObject(apl.Domain);
      Assert.Equal("session", ad.FriendlyName);
      Assert.NotEqual(AppDomain.CurrentDomain, ad);
      void* t = apl.Entry<del_GetTypeOf>("GetTypeOf")(ref *apl.Block, null, Interpreter.Str("System.String"));
      Assert.Equal(1, apl.Entry<del_Equality>("Equality")(ref *apl.Block, t, t));
      Assert.Equal(1, apl.Entry<del_Destroy>("Destroy")(t, 0));
      void* d = apl.Domain;
      // BinAppDomain unloads the domain and clears the handle. A second call on the now-null
      // handle returns 0, and the unloaded domain can no longer be used.
      Assert.Equal(1, Module1.BinAppDomain((int*)apl.Block, &d));
      Assert.True(d == null);
      Assert.Equal(0, Module1.BinAppDomain((int*)apl.Block, &d));
      Assert.Throws<AppDomainUnloadedException>(() => ad.FriendlyName);
   }
}
