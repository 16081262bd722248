/*
 * Registers every service of the rpthtml parsing pipeline as scoped: the document parser, exact
 * tag parsers, meta tag parts and validations, a default tag parser, attribute parsers, tag
 * extenders and the field pipeline. Most interfaces get several implementations, and some classes
 * are registered under more than one interface.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter.Bool;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter.Double;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Initializer;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Method;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Converters.Aspose;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Converters.AsposePdf;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Extenders;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Meta;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Meta.DataBinding;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Meta.Layout;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Extensions;

public static class BrirariaHtmlParsingExtensions
{
	/// <summary>
	/// AddScoped appends a registration without checking for duplicates, so calling this twice
	/// lists each implementation twice when the collection is resolved.
	/// </summary>
	public static void AddBrirariaHtmlParsingServices(this IServiceCollection services)
	{
		// All registrations are scoped, so within one scope every resolution of a registration
		// returns the same instance.
		services.AddScoped<IDocumentParser, DocumentParser>();

		// Exact Parsers
		services.AddScoped<IExactTagParser, BrirariaTagParser>();
		// When IEnumerable<IExactTagParser> is resolved, the parsers come in the order they are
		// registered here. A single IExactTagParser resolves to the last one registered.
		services.AddScoped<IExactTagParser, BrirariaReportTagParser > ();
		services.AddScoped<IExactTagParser, BrirariaReportHeaderTagParser>();
		services.AddScoped<IExactTagParser, BrirariaReportFooterTagParser>();
		services.AddScoped<IExactTagParser, BrirariaReportBodyTagParser>();
		services.AddScoped<IExactTagParser, BrirariaPageNumberTagAsposeParser>();
		services.AddScoped<IExactTagParser, BrirariaPageNumberTagAsposePdfParser>();

		// BrirariaReportMeta
		services.AddScoped<IExactTagParser, BrirariaReportMetaTagParser>();
		services.AddScoped<IExactTagParser, BrirariaReportMetaStyleTagParser>();
		services.AddScoped<IExactTagParser, BrirariaPluginMetaTagParser>();
		services.AddScoped<IExactTagParser, BrirariaMetaTagParser>();
		// Meta tag parts are registered apart from the exact tag parsers, under their own
		// interface.
		services.AddScoped<IMetaTagParserPart, BrirariaMetaDataBindingTagParserPart>();
		services.AddScoped<IMetaTagParserPart, BrirariaMetaLayoutPageTagParserPart>();
		services.AddScoped<IMetaTagParserPart, BrirariaMetaLayoutPageConditionalTagParserPart>();
		services.AddScoped<IMetaTagParserPart, BrirariaMetaLayoutHeaderTagParserPart>();
		services.AddScoped<IMetaTagParserPart, BrirariaMetaLayoutFooterTagParserPart>();
		services.AddScoped<IMetaTagParserPart, DataVariablesMetaTagParserPart>();
		services.AddScoped<IMetaTagParserPart, DataExpressionsMetaTagParserPart>();

		// Meta validations
		services.AddScoped<IMetaValidationLogicPart, DataExpressionsMetaTagParserPart>();
		// These classes are also registered under other interfaces. Each registration names the
		// implementation type, so every interface gets its own instance per scope, and state is
		// not shared between those instances.
		services.AddScoped<IMetaValidationLogicPart, BrirariaPluginMetaTagParser>();
		services.AddScoped<IMetaValidationLogicPart, BrirariaMetaLayoutPageConditionalTagParserPart>();

		// Default Parser
		services.AddScoped<ITagParser, AnyTagParser>();

		// Attributes
		services.AddScoped<IAttributeParser, DataBindAttributeParser>();
		// The attribute parsers resolve as a collection in this registration order.
		services.AddScoped<IAttributeParser, DataBindIteratorAttributeParser>();
		services.AddScoped<IAttributeParser, DataBindCounterAttributeParser>();
		services.AddScoped<IAttributeParser, DataBindIteratorAmountAttributeParser>();
		services.AddScoped<IAttributeParser, DataBindIteratorDividerAttributeParser>();
		services.AddScoped<IAttributeParser, DataBindConditionAttributeParser>();
		services.AddScoped<IAttributeParser, CalculatableStyleAttributeParser>();

		// Extenders
		services.AddScoped<ITagParserExtendersFactory, TagParserExtendersFactory>();
		// Extenders are registered beside the factory, which is a separate scoped service.
		services.AddScoped<ITagParserExtender, BrirariaReportMetaAfterTagExtender>();
		services.AddScoped<ITagParserExtender, BrirariaReportMetaStyleAfterContentTagExtender>();

		// Fields
		services.AddScoped<IFieldCallManager, FieldCallManager>();

		// Field Initializer
		services.AddScoped<IFieldInitializer, DefaultFieldInitializer>();

		// Field Formatters
		services.AddScoped<FieldFormatter>();
		// FieldFormatter is registered both as itself and as IFieldProcessor. These two
		// registrations give two separate instances in one scope.
		services.AddScoped<IFieldProcessor, FieldFormatter>();
		services.AddScoped<IFieldFormatterPart, DateBindFormatterPart>();
		services.AddScoped<IFieldFormatterPart, BoolBindFormatterPart>();
		services.AddScoped<IFieldFormatterPart, DoubleBindFormatterPart>();

		// Field Method Processors
		services.AddScoped<IFieldProcessor, MethodFieldProcessor>();
		// Each method part is registered again below as IFieldModifierProcessor. Resolving it
		// through each interface gives a separate scoped instance.
		services.AddScoped<IMethodFieldProcessorPart, TakeMethodFieldProcessorPart>();
		services.AddScoped<IMethodFieldProcessorPart, SkipMethodFieldProcessorPart>();
		services.AddScoped<IMethodFieldProcessorPart, LengthMethodFieldProcessorPart>();
		services.AddScoped<IMethodFieldProcessorPart, FirstOrDefaultMethodFieldProcessorPart>();
		services.AddScoped<IMethodFieldProcessorPart, LastOrDefaultMethodFieldProcessorPart>();
		services.AddScoped<IMethodFieldProcessorPart, WhereMethodFieldProcessorPart>();

		// Field Modifier Processors
		services.AddScoped<IFieldModifierProcessor, TakeMethodFieldProcessorPart>();
		// This list repeats the method parts above in the same order, so both collections resolve
		// in the same sequence.
		services.AddScoped<IFieldModifierProcessor, SkipMethodFieldProcessorPart>();
		services.AddScoped<IFieldModifierProcessor, LengthMethodFieldProcessorPart>();
		services.AddScoped<IFieldModifierProcessor, FirstOrDefaultMethodFieldProcessorPart>();
		services.AddScoped<IFieldModifierProcessor, LastOrDefaultMethodFieldProcessorPart>();
		services.AddScoped<IFieldModifierProcessor, WhereMethodFieldProcessorPart>();
	}
}
