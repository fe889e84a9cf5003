// Small AMF3 codec standing in for the vendored Interlace AMF library: the AMF3 type markers.
namespace Interlace.Amf
{
    public enum AmfMarker : byte
    {
        Undefined = 0x00,
        Null = 0x01,
        False = 0x02,
        True = 0x03,
        Integer = 0x04,
        Double = 0x05,
        String = 0x06,
        Date = 0x08,
        Array = 0x09,
        Object = 0x0A,
        ByteArray = 0x0C
    }
}
