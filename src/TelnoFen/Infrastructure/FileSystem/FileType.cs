/*
 * Flags enum of file content kinds, one bit each; IsBundle matches either bundle form in one mask
 * test.
 */
using System;

namespace TelnoFen.Infrastructure.FileSystem
{
    [Flags()]
    public enum FileType
    {
        Bytes = 1,
        Texture = 2,
        AmfObject = 4,
        UncompressedBundle = 8,
        Bundle = 16,
        IsBundle = Bundle | UncompressedBundle,
        Text = 32,
        AmfArray = 64
    }
}
