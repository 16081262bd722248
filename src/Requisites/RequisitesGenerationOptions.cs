/*
 * Options for requisite generation: allowed model type names and a foreign-key exclusion flag.
 */
namespace Briraria.Platform.PrintService.Requisites;

public class RequisitesGenerationOptions
{
    public string[] AllowedModelTypes { get; set; }
    public bool ExcludeForeginKeys { get; set; } = true;
}
