// Stand-in for the maker's comm library (Dratavo.Comm.Protocol): little-endian payload reader.
using System.Text;

namespace Dratavo.Comm.Protocol;

/// <summary>
/// Reads the strings DratavoStreamWriter writes: [int32 byte length, -1 for null][UTF-8 bytes].
/// </summary>
public class DratavoStreamReader : BinaryReader
{
    public DratavoStreamReader(Stream stream) : base(stream, Encoding.UTF8, true)
    {
    }

    public string? ReadDratavoString()
    {
        var length = ReadInt32();
        if (length < 0)
        {
            return null;
        }
        return Encoding.UTF8.GetString(ReadBytes(length));
    }
}
