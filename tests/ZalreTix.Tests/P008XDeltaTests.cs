using System;
using System.IO;
using Com.EltaNex.Common.XDelta;
using Xunit;

namespace ZalreTix.Tests
{
    public class P008XDeltaTests
    {
        /// <summary>
        /// The new file is 30000 + 60000 + 5 + 90000 + 700 = 180705 bytes. The 5 inserted bytes
        /// land at offset 90000, past 65536.
        /// </summary>
        static byte[] Edit(byte[] old)
        {
            // the new version: a block cut out, a few bytes inserted past 64 KB, a changed tail
            var m = new MemoryStream();
            m.Write(old, 0, 30000);
            m.Write(old, 40000, 60000);
            m.Write(new byte[] { 1, 2, 3, 4, 5 }, 0, 5);
            m.Write(old, 100000, 90000);
            m.Write(new byte[700], 0, 700);
            return m.ToArray();
        }

        [Fact]
        public void Delta_AppliedToOldFile_GivesBackNewFile()
        {
            byte[] old = new byte[200000];
            // A fixed seed gives the same bytes each run. Random bytes leave the patch nothing to
            // gain but copies from the old file.
            new Random(7).NextBytes(old);
            byte[] neu = Edit(old);
            IDeltaService engine = DeltaServiceSingleton.Get();
            var patch = new MemoryStream();
            engine.ComputeDelta(new MemoryStream(old), new MemoryStream(neu), patch);
            // Most of the new file is copied from the old one, so the patch stays small.
            Assert.True(patch.Length < 2000, "patch of " + patch.Length + " bytes");

            patch.Seek(0, SeekOrigin.Begin);
            // 180705, read from the patch alone. Reading moved the stream, so it is rewound again.
            Assert.Equal(neu.Length, engine.GetResultSizeFromPatch(patch));
            patch.Seek(0, SeekOrigin.Begin);
            var result = new MemoryStream();
            engine.Patch(new MemoryStream(old), patch, result);
            Assert.Equal(neu, result.ToArray());
        }

        [Fact]
        public void Patch_TruncatedOrForeign_ThrowsBadPatch()
        {
            byte[] old = new byte[5000];
            new Random(3).NextBytes(old);
            var patch = new MemoryStream();
            DeltaServiceSingleton.Get().ComputeDelta(new MemoryStream(old), new MemoryStream(Edit2(old)), patch);
            // The patch without its last byte.
            byte[] cut = new byte[patch.Length - 1];
            Array.Copy(patch.ToArray(), cut, cut.Length);
            Assert.Throws<BadPatchException>(() => DeltaServiceSingleton.Get().Patch(new MemoryStream(old), new MemoryStream(cut), new MemoryStream()));
            // a copy reaching past the end of a shorter source
            patch.Seek(0, SeekOrigin.Begin);
            Assert.Throws<BadPatchException>(() => DeltaServiceSingleton.Get().Patch(new MemoryStream(new byte[100]), patch, new MemoryStream()));
            // Old data is not a patch.
            Assert.Throws<BadPatchException>(() => DeltaServiceSingleton.Get().GetResultSizeFromPatch(new MemoryStream(old)));
        }

        static byte[] Edit2(byte[] old)
        {
            // A copy, so old stays intact as the source, with one byte flipped in the middle.
            byte[] b = (byte[])old.Clone();
            b[2500] ^= 0xFF;
            return b;
        }
    }
}
