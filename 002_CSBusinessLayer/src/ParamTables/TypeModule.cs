using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CS.BusinessLayer.ParamTables
{
    /// <summary>
    /// Доступные типы элементов в применении данного программного продукта.
    /// Значения могут быть объединены через оператор | для указани допустимых вариаций.
    /// </summary>
    [DataContract]
    [Flags]
    public enum TypeModule
    {
        /// <summary>
        /// Заглушка
        /// </summary>
        [EnumMember, XmlEnum]
        Cap = 1 << 0,
        /// <summary>
        /// Уплотнение
        /// </summary>
        [EnumMember, XmlEnum]
        Sealing = 1 << 1
    }
}
