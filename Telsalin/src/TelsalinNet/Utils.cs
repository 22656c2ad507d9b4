/*
 * Answers small reflection questions about exceptions, methods, types and objects: exception
 * kinds, constructors, the default member that DefaultMemberAttribute names, whether a type is
 * System.Array itself or an array type, void return types, and whether an object is an array. The
 * methods keep no state and do not call one another.
 */
using System;
using System.Reflection;
using System.Threading;

namespace TelsalinNet {
   /// <summary>
   /// Small reflection tests shared by the bridge and the compiler.
   /// </summary>
   public class Utils {
      public static bool IsThreadAbortException(Exception e) {
         return e is ThreadAbortException;
      }

      public static bool IsTargetInvocationException(Exception e) {
         return e is TargetInvocationException;
      }

      public static bool IsConstructor(MethodBase m) {
         return m is ConstructorInfo;
      }

      /// <summary>
      /// The name that the type's DefaultMemberAttribute gives, or null.
      /// </summary>
      public static string FindDefaultProperty(Type t) {
         // The true argument counts inherited attributes too; when several are found, only the
         // first one's name is given.
         object[] atts = t.GetCustomAttributes(typeof(DefaultMemberAttribute), true);
         return (atts.Length != 0) ? ((DefaultMemberAttribute)atts[0]).MemberName : null;
      }

      public static Type typeof_Object() {
         return typeof(object);
      }

      /// <summary>
      /// True only for System.Array itself, not for array types such as int[]; Type_IsArray tests
      /// for those.
      /// </summary>
      public static bool Type_IsSystemArray(Type t) {
         return t.Equals(typeof(Array));
      }

      public static bool Type_IsArray(Type t) {
         return t.IsArray;
      }

      /// <summary>
      /// _IsMember uses this test to decide whether a method sets bit 4 of fnsyn, meaning it gives
      /// a value.
      /// </summary>
      public static bool IsVoid(Type t) {
         return t.Equals(typeof(void));
      }

      public static bool ObjectIsArray(object o) {
         return o is Array;
      }
   }
}
