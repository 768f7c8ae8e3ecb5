// Writes ImageHelper.AllImages.resources: a blank 16x16 image under each key of AllImages.keys, of the
// size given after the key (WxH) where its reader needs one (missing art, blank placeholders). Run from this folder:
//   mcs -r:System.Drawing MakeAllImages.cs && mono MakeAllImages.exe && rm MakeAllImages.exe
using System;
using System.Drawing;
using System.IO;
using System.Resources;

class MakeAllImages
{
    static void Main()
    {
        using (ResourceWriter w = new ResourceWriter("ImageHelper.AllImages.resources"))
        {
            foreach (string line in File.ReadAllLines("AllImages.keys"))
            {
                string[] p = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length == 0 || p[0].StartsWith("#")) continue;
                if (p.Length > 1 && p[1] == "icon") w.AddResource(p[0], new Icon(new MemoryStream(BlankIco())));
                else if (p.Length > 1 && p[1].Contains("x")) w.AddResource(p[0], new Bitmap(int.Parse(p[1].Split('x')[0]), int.Parse(p[1].Split('x')[1])));
                else w.AddResource(p[0], new Bitmap(16, 16));
            }
        }
    }

    // A 16x16 32-bit icon, fully transparent.
    static byte[] BlankIco()
    {
        MemoryStream m = new MemoryStream();
        BinaryWriter b = new BinaryWriter(m);
        b.Write((short)0); b.Write((short)1); b.Write((short)1);
        b.Write((byte)16); b.Write((byte)16); b.Write((byte)0); b.Write((byte)0);
        b.Write((short)1); b.Write((short)32); b.Write(40 + 16 * 16 * 4 + 16 * 4); b.Write(22);
        b.Write(40); b.Write(16); b.Write(32); b.Write((short)1); b.Write((short)32);
        b.Write(0); b.Write(16 * 16 * 4); b.Write(0); b.Write(0); b.Write(0); b.Write(0);
        b.Write(new byte[16 * 16 * 4]);
        for (int i = 0; i < 16 * 4; i++) b.Write((byte)0xFF);
        return m.ToArray();
    }
}
