using Briraria.Platform.Metadata;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Requisites.Utils;

namespace Briraria.Platform.PrintService.Requisites;

/// <summary>
/// Кастомизированный транслятор типов сущностей из отображения Hbm в привязку типов данных данных печатных форм <see cref="PropertyType"/>
/// </summary>
public interface IHbmTypeTranslator
{
    /// <summary>
    /// Переводит указанную запись с типом в соответствующий тип <see cref="PropertyType"/>
    /// </summary>
    /// <param name="mapping">Метаинформация строки типа данных</param>
    /// <param name="enums">Массив атрибутов перечисления возможных данных</param>
    HbmTypeTranslated Translate(HbmType mapping, EnumData[] enums);
}
