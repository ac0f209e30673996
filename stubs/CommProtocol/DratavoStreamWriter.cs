// Stand-in for the maker's comm library (Dratavo.Comm.Protocol): little-endian payload writer.
using System.Text;

namespace Dratavo.Comm.Protocol;

/// <summary>
/// Strings are [int32 byte length, -1 for null][UTF-8 bytes], whether written with Write(string)
/// or WriteDratavoString.
/// </summary>
public class DratavoStreamWriter : BinaryWriter
{
    public DratavoStreamWriter(Stream stream) : base(stream, Encoding.UTF8, true)
    {
    }

    public override void Write(string? value)
    {
        WriteDratavoString(value);
    }

    public void WriteDratavoString(string? value)
    {
        if (value == null)
        {
            base.Write(-1);
            return;
        }
        var bytes = Encoding.UTF8.GetBytes(value);
        base.Write(bytes.Length);
        base.Write(bytes);
    }
}
