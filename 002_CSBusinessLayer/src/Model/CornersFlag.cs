/*
 * Flags for the four box corners, one bit each, with combined values for each side and for all
 * corners; Module and Section test them with bitwise AND.
 */
using System;
using System.Runtime.Serialization;

namespace CS.BusinessLayer.Model
{
    /// <summary>
    /// box element corners
    /// </summary>
    [Flags]
    public enum CornersFlag
    {
        [EnumMember]
        LeftBottom = 1,
        [EnumMember]
        LeftTop = 2,
        [EnumMember]
        RightTop = 4,
        [EnumMember]
        RightBottom = 8,
        Bottom = LeftBottom | RightBottom,
        Top = LeftTop | RightTop,
        Right = RightBottom | RightTop,
        Left = LeftBottom | LeftTop,
        All = LeftBottom | RightBottom | LeftTop | RightTop
    }
}
