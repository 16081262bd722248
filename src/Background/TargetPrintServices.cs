using Briraria.Platform.PrintService.Localization;

namespace Briraria.Platform.PrintService.Background;

/// <summary>
/// Ключи сервисов, которыми формируется печатное представление: поставщика шаблона и
/// построителя модели данных.
/// </summary>
public class TargetPrintServices
{
    /// <summary>Ключ поставщика шаблона печати.</summary>
    public Guid TemplateProviderId { get; }

    /// <summary>Ключ построителя модели данных.</summary>
    public Guid ModelBuilderId { get; }

    public TargetPrintServices(Guid templateProviderId, Guid modelBuilderId)
    {
        if (templateProviderId == Guid.Empty || modelBuilderId == Guid.Empty)
            throw new ArgumentException(Errors.GuidEmptyServicesIdentifiers);

        TemplateProviderId = templateProviderId;
        ModelBuilderId = modelBuilderId;
    }

    public override string ToString() =>
        $"{{ {nameof(TemplateProviderId)}: {TemplateProviderId}; {nameof(ModelBuilderId)}: {ModelBuilderId} }}";
}
