namespace Briraria.Platform.PrintService.Requisites.Models.Parts;

/// <summary>
/// Часть расширенной модели <see cref="ExtendedModel"/>, поставляемая частью поставщика кастомизации.
/// </summary>
public class ExtendedModelPart : ExtendedModel, IModelPart
{
    /// <inheritdoc/>
    public bool Override { get; set; }

    public ExtendedModelPart()
    {
    }

    public ExtendedModelPart(string id) : base(id)
    {
    }

    /// <inheritdoc/>
    public override ExtendedModelPart Clone() => (ExtendedModelPart)base.Clone();
}
