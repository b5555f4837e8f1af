using System;
using System.Windows;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CS.BusinessLayer.Localization
{
    /// <summary>
    /// Перечень названий для локализации
    /// Перечень элементов должен соответствовать элементам перечисления CS.BusinessLayer.Localization.StringType
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum StringType
    {
        /// <summary>
        /// Used as key to pick localized texts, for example the module label through SpecName.
        /// </summary>
        SchemeName,         // Условное название схемы
        // String Constants
        AppUIName,          // Полное название софта
        ShortSpecName,      // Сокращенное название для спецификации
        SpecName,           // Наименование для спецификации
        #region "Доп форма спецификации"
        /// <summary>
        /// Members from here to the end are labels and values for the extra specification form; LBL
        /// members hold captions, the rest hold the filled in values.
        /// </summary>
        IND_NO_SIGN_LBL,    // Метка для доп. формы спецификации 
        SIGN_AND_DATE1_LBL, // Метка для доп. формы спецификации
        INVENTORY_NO_LBL,   // Метка для доп. формы спецификации
        /// <summary>
        /// Label for the duplicate inventory number field of the extra specification form.
        /// </summary>
        INVENTORY_NO_DUP_LBL,
        SIGN_AND_DATE2_LBL, // Метка для доп. формы спецификации
        IND_NO_SIGN,        // Значение для доп. формы спецификации
        SIGN_AND_DATE1,     // Значение для доп. формы спецификации
        INVENTORY_NO,       // Значение для доп. формы спецификации
        INVENTORY_NO_DUP,   // Значение для доп. формы спецификации
        SIGN_AND_DATE2,     // Значение для доп. формы спецификации
        CHNG_LBL,           // Метка для доп. формы спецификации
        LIST_LBL1,          // Метка для доп. формы спецификации
        DOC_NO,             // Значение для доп. формы спецификации
        SIGN_LBL,           // "Подп." метка для доп. формы спецификации
        DATE_LBL,           // "Дата" метка для доп. формы спецификации
        DEV_LBL,            // "Разраб." метка для доп. формы спецификации
        DEV,                // Значение для доп. формы спецификации <тип ведущего специалиста>
        CHECK_LBL,          // "Пров." метка для доп. формы спецификации
        CHECK,              // Значение для доп. формы спецификации <инициалы проверившего>
        TCTL_LBL,           // "Т.контр." метка для доп. формы спецификации
        TCTL,               // Значение для доп. формы спецификации <инициалы тех. контролера>
        NCTL_LBL,           // "Н.контр." метка для доп. формы спецификации
        NCTL,               // Значение для доп. формы спецификации <инициалы норм. контролера>
        APPRV_LBL,          // "Утв." метка для доп. формы спецификации
        APPRV,              // Значение для доп. формы спецификации <инициалы утвердившего>
        LITERA_LBL,         // Метка для доп. формы спецификации
        WEIGHT_LBL,         // Метка для доп. формы спецификации
        SCALE_LBL,          // Метка для доп. формы спецификации
        LITERA_1,           // Значение для доп. формы спецификации
        LITERA_2,           // Значение для доп. формы спецификации
        LITERA_3,           // Значение для доп. формы спецификации
        LIST_LBL2,          // Метка для доп. формы спецификации
        LISTS_LBL,          // Метка для доп. формы спецификации
        #endregion
    }
}
