// Stand-in for the APL interpreter, the host that loads the bridge. It is not part of the
// product: it owns the interpreter's memory, builds and reads pockets, offers the services of
// sTelsalinInterfaces that the bridge calls, and calls the bridge through its entry table.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Stubs {
   /// <summary>
   /// A .NET object as the interpreter holds it: the bridge's handle for it.
   /// </summary>
   public struct Ref {
      public int Handle;
      public Ref(int handle) { Handle = handle; }
   }

   public unsafe partial class Interpreter {
      // The interpreter's memory: a region below 4 GB, since pockets hold addresses in words; each
      // domain's interpreter has its own, the next free one.
      const long Base = 0x10000000, Size = 256L << 20;
      static byte* top, end;
      static readonly object memoryLock = new object();

      [DllImport("libc", SetLastError = true)]
      static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

      /// <summary>
      /// Zeroed memory from the region, 8-byte aligned. The stand-in never frees it.
      /// </summary>
      public static void* Alloc(int bytes) {
         lock (memoryLock) {
            if (top == null) {
               // PROT_READ|PROT_WRITE; MAP_PRIVATE|MAP_ANONYMOUS|MAP_FIXED_NOREPLACE
               for (long a = Base; top == null && a + Size <= 1L << 32; a += Size)
                  if (mmap((IntPtr)a, (UIntPtr)(ulong)Size, 3, 0x2 | 0x20 | 0x100000, -1, IntPtr.Zero) == (IntPtr)a)
                     top = (byte*)a;
               if (top == null)
                  throw new OutOfMemoryException("the interpreter's memory cannot be mapped below 4 GB");
               end = top + Size;
            }
            byte* p = top;
            top += (bytes + 7) & ~7;
            if (top > end)
               throw new OutOfMemoryException("the interpreter's memory is full");
            return p;
         }
      }

      public readonly sTelsalinInterfaces* Block;
      readonly List<Delegate> services = new List<Delegate>();

      public Interpreter() {
         Block = (sTelsalinInterfaces*)Alloc(sizeof(sTelsalinInterfaces));
         Block->telsalin = (ITelsalin*)Alloc(Math.Max(8, sizeof(ITelsalin)));
         Block->objects = (ITelsalinObjects*)Alloc(Math.Max(8, sizeof(ITelsalinObjects)));
         Block->memory = (ITelsalinMemoryManager*)Alloc(sizeof(ITelsalinMemoryManager));
         Block->trans = (ITelsalinTranslate*)Alloc(Math.Max(8, sizeof(ITelsalinTranslate)));
         Block->sync = (ITelsalinSync*)Alloc(Math.Max(8, sizeof(ITelsalinSync)));
         Block->semap = (_RTL_CRITICAL_SECTION*)Alloc(Math.Max(8, sizeof(_RTL_CRITICAL_SECTION)));
         Block->memory->GetPocket = Service(new GetPocketFn(GetPocket));
         Block->telsalin->CallFunction = Service(new CallFunctionFn(CallFunction));
         Block->telsalin->Output = Service(new OutputFn(Output));
         Block->objects->AddType = Service(new MetadataReader.AddTypeFn(AddType));
         Threads();
      }

      /// <summary>
      /// A native-callable pointer for a service; the delegate is kept alive with the interpreter.
      /// </summary>
      internal void* Service(Delegate d) {
         services.Add(d);
         return (void*)Marshal.GetFunctionPointerForDelegate(d);
      }

      /// <summary>
      /// A pocket of that many words, zeroed but for word 0, its length.
      /// </summary>
      public static Pocket* GetPocket(int words) {
         Pocket* p = (Pocket*)Alloc(words * 4);
         p[0].word = words;
         return p;
      }

      // ---- Pockets (the layout is the one Pocket in Telsalin/src/Native.cs gives) ----

      public const int Char = 0, Bool = 1, Int8 = 2, Int16 = 3, Int32 = 4, Double = 5, Nested = 6;
      public const int RefCell = 22741;

      static readonly int[] ItemBits = { 8, 1, 8, 16, 32, 64, 32 };

      /// <summary>
      /// A new array pocket: kind 7 (15 when nested), the rank, the element type, the shape and
      /// room for the data.
      /// </summary>
      public static Pocket* NewArray(int eltype, int[] shape) {
         long n = 1;
         foreach (int s in shape)
            n *= s;
         int dataBytes = (int)((n * ItemBits[eltype] + 7) / 8);
         Pocket* p = GetPocket(3 + shape.Length + (dataBytes + 3) / 4 + (eltype == Double ? 1 : 0));
         p[2].word = (eltype == Nested ? 15 : 7) | (shape.Length << 4) | (eltype << 8);
         for (int i = 0; i < shape.Length; i++)
            p[3 + i].word = shape[i];
         return p;
      }

      public static int Rank(Pocket* p) { return (p[2].word >> 4) & 15; }

      public static int ElementType(Pocket* p) { return (p[2].word >> 8) & 15; }

      public static int[] Shape(Pocket* p) {
         int[] s = new int[Rank(p)];
         for (int i = 0; i < s.Length; i++)
            s[i] = p[3 + i].word;
         return s;
      }

      public static byte* Data(Pocket* p) { return (byte*)(p + 3 + Rank(p)); }

      /// <summary>
      /// A reference to a .NET object: its type cell is RefCell and word 3 holds the handle.
      /// </summary>
      public static Pocket* NewRef(int handle) {
         Pocket* p = GetPocket(4);
         p[2].word = RefCell;
         p[3].word = handle;
         return p;
      }
   }
}
