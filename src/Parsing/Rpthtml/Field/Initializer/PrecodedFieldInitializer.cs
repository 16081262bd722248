using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.Storage;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Initializer;

public partial class PrecodedFieldInitializer : IFieldInitializer {
	public string InvokationKey =>
		"BRIRARIAPrintService_PrecodedFieldInitializer";

	public Type[] TargetFieldPointerTypes =>
		new[]{typeof(PrecodedFieldPointer)};

	/// <summary>
	/// Returns the pointer's ready-made DeployString as the call text, and null for any other
	/// pointer type.
	/// </summary>
	public string BuildCall(IDocumentParseContext context, IFieldPointer field,
			bool awaitSupportive,
			params IParseVariable[] locals) =>
		field is PrecodedFieldPointer pfp ? pfp.DeployString : null;

	/// <summary>
	/// Готовая строка вызова подставляется в код без обращения к менеджеру вызовов, поэтому ключ не вызывается.
	/// </summary>
	public Task<object> InvokeAsync(TemplateDataModel model, object fieldValue, int tagOrder, params object[] args) =>
		throw new NotSupportedException();

	/// <inheritdoc cref="InvokeAsync"/>
	public Task<List<IKeyedEntity>> InvokeCollectionAsync(TemplateDataModel model, object fieldValue, int tagOrder, params object[] args) =>
		throw new NotSupportedException();

	/// <summary>
	/// Значение предварительно сформированного поля вычисляется только его готовым кодом.
	/// </summary>
	public Task<object> GetFieldValueAsync(IFieldPointer field, TemplateDataModel model, params IParseVariable[] locals) =>
		throw new NotSupportedException();
}
