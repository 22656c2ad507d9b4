using System;
using System.Reflection;

public partial class ToTelsalin {

    private int _ToTelsalin(Assembly ass, string name, int dbg, Type t) {
        throw new NotImplementedException();
    }
}
