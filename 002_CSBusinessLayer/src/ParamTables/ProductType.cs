/*
 * Product kinds as single-bit flags from 1 to 64, one bit each, so several kinds can be combined
 * into one value with bitwise OR.
 */
using System;
using System.Runtime.Serialization;

namespace CS.BusinessLayer.ParamTables
{
    [Flags]
    public enum ProductType
    {
        [EnumMember]
        FrameRVM = 1,
        [EnumMember]
        FrameRVO = 1 << 1,
        [EnumMember]
        Anchor = 1 << 2,
        [EnumMember]
        Block = 1 << 3,
        [EnumMember]
        FrameRVMU = 1 << 4,
        [EnumMember]
        FrameRoundFlange = 1 << 5,
        [EnumMember]
        FrameRoundWelding = 1 << 6
    }
}
