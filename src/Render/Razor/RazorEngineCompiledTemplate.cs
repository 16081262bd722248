/*
 * Wraps a compiled template type together with the collectible load context that holds its
 * assembly. Each Run or RunAsync creates a fresh template instance, initialises it with the stream
 * and model, executes it and disposes it. So one compiled template can render many times. Dispose
 * clears the type and unloads the context, and later calls then fail on the null fields.
 */
using Briraria.Platform.PrintService.Render.Data.Model;

using System;
using System.IO;
using System.Runtime.Loader;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Render.Razor;

public class RazorEngineCompiledTemplate
  : IRazorEngineCompiledTemplate
{
  private Type _templateType;
  private TemplateAssemblyLoadContext _assemblyLoadContext;

  internal RazorEngineCompiledTemplate(Type templateType, TemplateAssemblyLoadContext assemblyLoadContext)
  {
    this._templateType = templateType ?? throw new ArgumentNullException(nameof (templateType));
    this._assemblyLoadContext = assemblyLoadContext ?? throw new ArgumentNullException(nameof (assemblyLoadContext));
  }

  public void Run(Stream destination, TemplateDataModel model, Encoding enc = null)
  {
    // Disposing the instance disposes its writer, which flushes the rendered text into
    // destination.
    using (RazorEngineTemplateBase instance = (RazorEngineTemplateBase) Activator.CreateInstance(this._templateType))
    {
      instance.Init(destination, model, enc);
      instance.Execute();
    }
  }

  public async Task RunAsync(
    Stream destination,
    TemplateDataModel model,
    Encoding enc = null,
    CancellationToken ct = default)
  {
    RazorEngineTemplateBase instance = (RazorEngineTemplateBase) Activator.CreateInstance(this._templateType);
    try
    {
      // The token reaches the template, so cancellation stops rendering at its next write. Run
      // passes none.
      instance.Init(destination, model, enc, ct);
      await instance.ExecuteAsync();
    }
    finally
    {
      if (instance != null)
        instance.Dispose();
    }
  }

  public void Dispose()
  {
    this._templateType = (Type) null;
    // Unload only starts unloading. The assembly is freed once nothing references its types.
    this._assemblyLoadContext.Unload();
    this._assemblyLoadContext = (TemplateAssemblyLoadContext) null;
    GC.SuppressFinalize((object) this);
  }

  public override string ToString()
  {
    return string.Format("[ TemplateType: {0}; TemplateAssembly: {1} ]", (object) this._templateType, (object) this._templateType.Assembly);
  }

  public override bool Equals(object obj)
  {
    if (this == obj)
      return true;
    // Two wrappers are equal when they hold the same type and the same context instance.
    return obj is RazorEngineCompiledTemplate engineCompiledTemplate && this._templateType.Equals(engineCompiledTemplate._templateType) && this._assemblyLoadContext.Equals((object) engineCompiledTemplate._assemblyLoadContext);
  }

  public override int GetHashCode()
  {
    // Combines the same two fields as Equals, so equal wrappers get equal hash codes.
    return this._templateType.GetHashCode() ^ this._assemblyLoadContext.GetHashCode();
  }
}
