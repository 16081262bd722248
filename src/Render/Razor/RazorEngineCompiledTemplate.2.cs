using System;
using System.Threading.Tasks;
using System.Runtime.Loader;

namespace Briraria.Platform.PrintService.Render.Razor
{
	/// <summary>
	/// Скомпилированный шаблон Razor.
	/// </summary>
	/// <typeparam name="T">Тип модели.</typeparam>
	public class RazorEngineCompiledTemplate<T> : IRazorEngineCompiledTemplate<T> where T : IRazorEngineTemplate
	{
		/// <summary>
		/// Тип шаблона.
		/// </summary>
		private Type _templateType;

		/// <summary>
		/// Контекст исполняемой сборки шаблона.
		/// </summary>
		private TemplateAssemblyLoadContext _assemblyLoadContext;
		
		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="templateType">Тип шаблона.</param>
		/// <param name="assemblyLoadContext">Контекст сборки.</param>
		/// <exception cref="ArgumentNullException"></exception>
		internal RazorEngineCompiledTemplate(Type templateType, TemplateAssemblyLoadContext assemblyLoadContext)
		{
			_templateType = templateType ?? throw new ArgumentNullException(nameof(templateType));
			_assemblyLoadContext = assemblyLoadContext ?? throw new ArgumentNullException(nameof(assemblyLoadContext));
		}

		/// <inheritdoc/>
		public string Run(Action<T> initializer)
			=> RunAsync(initializer).GetAwaiter().GetResult();

		/// <summary>
		/// Выполнить шаблон асинхронно.
		/// </summary>
		/// <param name="initializer">Инициализатор шаблона.</param>
		/// <returns>Выполненный шаблон.</returns>
		public async Task<string> RunAsync(Action<T> initializer)
		{
			// A new template instance is created for every run, so model state set by the
			// initializer never carries over between runs.
			var template = (T)Activator.CreateInstance(_templateType);
			// The initializer runs before execution and must set everything the template reads,
			// such as Model.
			initializer(template);
			await template.ExecuteAsync();

			return await template.ResultAsync();
		}

		/// <inheritdoc/>
		public void Dispose()
		{
			_templateType = null;
			// Unloading the context lets the template assembly be collected; the instance cannot
			// be run afterwards because _templateType is null.
			_assemblyLoadContext.Unload();
			_assemblyLoadContext = null;

			GC.SuppressFinalize(this);
		}

		#region System.Object

		/// <inheritdoc/>
		public override string ToString()
			=> $"[ TemplateType: {_templateType}; TemplateAssembly: {_templateType.Assembly} ]";

		/// <inheritdoc/>
		public override bool Equals(object obj)
			=> ReferenceEquals(this, obj) || (obj is RazorEngineCompiledTemplate<T> parameters && _templateType.Equals(parameters._templateType) && _assemblyLoadContext.Equals(parameters._assemblyLoadContext));

		/// <inheritdoc/>
		public override int GetHashCode()
			=> _templateType.GetHashCode() ^ _assemblyLoadContext.GetHashCode();

		#endregion
	}
}
