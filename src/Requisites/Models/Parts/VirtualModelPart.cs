namespace Briraria.Platform.PrintService.Requisites.Models.Parts;

/// <summary>
/// Часть виртуальной модели <see cref="VirtualModel"/>, поставляемая частью поставщика кастомизации.
/// </summary>
public class VirtualModelPart : VirtualModel, IModelPart
{
    /// <inheritdoc/>
    public bool Override { get; set; }

    public VirtualModelPart()
    {
    }

    public VirtualModelPart(string id) : base(id)
    {
    }

    /// <inheritdoc/>
    public override VirtualModelPart Clone() => (VirtualModelPart)base.Clone();
}
