/*
 * Plain record of a name, return type, argument types and names, and method attributes; Append
 * returns a new array with this record added last and leaves the input array unchanged.
 */
using System;
using System.Reflection;

class FunctionDefinition {
    public string Name;
    public Type ReturnType;
    public Type [] ArgTypes;
    public String [] ArgNames;
    public MethodAttributes atts;

    public FunctionDefinition[] Append(FunctionDefinition [] all) {
   FunctionDefinition []ret = new FunctionDefinition [all.Length+1];
   for(int i = 0; i < all.Length;i++) {
      ret[i] = all[i];
   }
   ret[all.Length] = this;
   return ret;
    }

}
