/*
 * Checks that Module1.__ReadUnicodeFile decodes a file by its UTF-8 or UTF-16 byte-order mark. It
 * must give null when the mark is missing, the file is too short or the file does not exist. It
 * also checks that two imported native calls answer. Write puts bytes in a temporary file, and
 * Concat builds marked content.
 */
using System.IO;
using System.Text;
using Xunit;

public class ReadUnicodeFileTests {
   static string Write(byte[] bytes) {
      string f = Path.GetTempFileName();
      File.WriteAllBytes(f, bytes);
      return f;
   }

   [Fact]
   public void ReadsUtf8AndUtf16FilesByTheirMarks() {
      string utf8 = Write(new UTF8Encoding(true).GetPreamble().Concat("a←b"));
      string utf16 = Write(new UnicodeEncoding(false, true).GetPreamble().Concat("x⍴y", true));
      Assert.Equal("a←b", new string(Module1.__ReadUnicodeFile(utf8, -1)));
      Assert.Equal("x⍴y", new string(Module1.__ReadUnicodeFile(utf16, -1)));
   }

   [Fact]
   public void AFileWithNoMarkOrTooShortGivesNull() {
      Assert.Null(Module1.__ReadUnicodeFile(Write(Encoding.ASCII.GetBytes("plain")), -1));
      // A lone first byte of the UTF-8 mark does not count as a mark.
      Assert.Null(Module1.__ReadUnicodeFile(Write(new byte[] { 0xef }), -1));
      Assert.Null(Module1.__ReadUnicodeFile(Path.Combine(Path.GetTempPath(), "no-such-file.txt"), -1));
   }

   [Fact]
   public void ImportsAnswerThroughTheMapping() {
      Assert.NotEqual(0u, Module1.GetThreadId());
      unsafe {
         fixed (byte* s = Encoding.ASCII.GetBytes("four\0"))
            Assert.Equal(4u, Module1.strlen((sbyte*)s));
      }
   }
}

static class Bytes {
   /// <summary>
   /// Puts the mark bytes first, followed by the text encoded as UTF-16 little-endian when utf16 is
   /// set and as UTF-8 otherwise.
   /// </summary>
   public static byte[] Concat(this byte[] mark, string s, bool utf16 = false) {
      byte[] b = utf16 ? Encoding.Unicode.GetBytes(s) : Encoding.UTF8.GetBytes(s);
      byte[] r = new byte[mark.Length + b.Length];
      mark.CopyTo(r, 0);
      b.CopyTo(r, mark.Length);
      return r;
   }
}
