using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using System;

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
}
