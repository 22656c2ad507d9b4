using Stubs;
using Xunit;

public unsafe class StartTests {
   [Fact]
   public void EntriesAreCallableThroughTheTable() {
      Interpreter apl = new Interpreter();
      Assert.NotEqual(0, apl.Start());
      void* h = null;
      int found = apl.Entry<del_IsType>("IsType")(ref *apl.Block, null, Interpreter.Str("System.String"), &h);
      Assert.Equal(0, found);
      void* t = apl.Entry<del_GetTypeOf>("GetTypeOf")(ref *apl.Block, null, Interpreter.Str("System.String"));
      Assert.Equal(typeof(string), Module1.GetSavedObject(t));
   }
}
