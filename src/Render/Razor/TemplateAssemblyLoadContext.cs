/*
 * Collectible load context for template assemblies. Load returns null, so dependencies resolve
 * from the default context.
 */
using System.Reflection;
using System.Runtime.Loader;

namespace Briraria.Platform.PrintService.Render.Razor;

public class TemplateAssemblyLoadContext
  : AssemblyLoadContext
{
  public TemplateAssemblyLoadContext()
    : base(isCollectible: true)
  {
  }

  protected override Assembly Load(AssemblyName name) => (Assembly) null;
}
