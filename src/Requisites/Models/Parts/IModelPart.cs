namespace Briraria.Platform.PrintService.Requisites.Models.Parts;

/// <summary>
/// A part of a model's requisites that one attribute supplies.
/// </summary>
public interface IModelPart
{
    /// <summary>
    /// Перезаписывать ли результат, если уже есть реквизиты, полученные с другого атрибута ранее 
    /// </summary>
    public bool Override { get; set; }
}
