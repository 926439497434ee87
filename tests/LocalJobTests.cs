/*
 * Exercises two PDAService jobs that need no database. SetBit and GetBit work on a 16-bit ushort.
 * The file download serves bytes from the Update folder beside the test binaries, and missing
 * names and paths that climb out of that folder give 0 or null.
 */
using System;
using System.IO;
using com.garravik;
using Xunit;

namespace PDAService.Tests
{
    // Jobs that need no database: bit flags and the client update download.
    public class LocalJobTests
    {
        [Fact]
        public void SetBitAndGetBit()
        {
            com.garravik.PDAService service = new com.garravik.PDAService();
            // Setting bit 3 of 0 gives 1 << 3 = 8.
            ushort value = service.SetBit(0, 3, true);
            Assert.Equal(8, value);
            Assert.True(service.GetBit(value, 3));
            Assert.False(service.GetBit(value, 2));
            Assert.Equal(0, service.SetBit(value, 3, false));
            // Index 16 lies past the 16 bits of a ushort, so the value comes back unchanged.
            Assert.Equal(value, service.SetBit(value, 16, true));
        }

        [Fact]
        public void UpdateDownload()
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Update");
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "client.bin"), new byte[] { 1, 2, 3, 4, 5, 6 });
            com.garravik.PDAService service = new com.garravik.PDAService();

            Assert.Equal(6, service.GetFileLength("client.bin"));
            // Offset 2 and count 3 over the bytes 1 to 6 yield 3, 4, 5.
            Assert.Equal(new byte[] { 3, 4, 5 }, service.GetFile("client.bin", 2, 3));
            Assert.Equal(0, service.GetFileLength("missing.bin"));
            Assert.Null(service.GetFile("missing.bin", 0, 1));
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "outside.txt"), "x");
            // outside.txt does exist one level above Update, so a 0 here shows the ../ path is
            // refused and not merely missing.
            Assert.Equal(0, service.GetFileLength("../outside.txt"));
            Assert.Null(service.GetFile("../outside.txt", 0, 1));
        }
    }
}
