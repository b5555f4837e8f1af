using System.Runtime.Serialization;

namespace CS.BusinessLayer.Model
{
    /// <summary>
    /// available filling type
    /// </summary>
    public enum FillingType
    {
        [EnumMember]
        Row = 1,
        [EnumMember]
        Single = 2
    }
}
