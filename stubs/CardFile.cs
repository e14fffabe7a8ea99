// Part of the stand-ins (linked into the Magtek, OPOS, RBA_SDK and ChipDNA server stand-ins): reads
// the card file named by SWIPE_STANDIN_CARD whole. A card written line by line (as printf does) is
// taken once the file has stayed the same for a moment.
using System.IO;
using System.Threading;

internal static class CardFile
{
    //  The file's text once two reads 200 ms apart agree; null when it cannot be read
    public static string ReadWhole(string path)
    {
        string text = Read(path), before;
        do
        {
            before = text;
            Thread.Sleep(200);
            text = Read(path);
        }
        while (text != before);
        return text;
    }

    //  Read without keeping the writer out
    private static string Read(string path)
    {
        try
        {
            using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
            {
                return reader.ReadToEnd();
            }
        }
        catch (IOException)
        {
            return null;
        }
    }
}
