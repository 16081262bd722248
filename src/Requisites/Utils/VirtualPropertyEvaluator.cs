using Briraria.Platform.PrintService.Render.Data.Model;

namespace Briraria.Platform.PrintService.Requisites.Utils;

/// <summary>
/// Функция получения данных виртуального свойства
/// </summary>
/// <param name="model">Объект данных из шаблона</param>
/// <param name="templateDataModel">Модель данных шаблона</param>
/// <returns>Вычисленное значение виртуального свойства</returns>
public delegate object? VirtualPropertyEvaluator(object? model, TemplateDataModel templateDataModel);
