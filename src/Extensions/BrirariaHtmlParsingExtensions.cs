/*
 * Registers the report HTML parsing pipeline in the dependency injection container, all as scoped
 * services. It covers the document parser, the exact-tag parsers with their meta-tag parts and
 * validation parts, and the fallback AnyTagParser under ITagParser. It also covers the attribute
 * parsers, the tag extenders and their factory, and the field call manager. The field
 * initializers, processors, formatter parts and method parts are registered here too, along with
 * one pre-render action. Because everything is scoped, each descriptor yields one instance per
 * scope and a fresh one in the next scope.
 */
#region

using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter.Bool;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter.Double;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter.String;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Initializer;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Method;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Extenders;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Meta;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Meta.DataBinding;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Meta.Layout;
using IPreRenderAction = Briraria.Platform.PrintService.Template.Engine.IPreRenderAction;

#endregion

namespace Briraria.Platform.PrintService.Extensions;

/// <summary>
/// AddScoped never removes or replaces an earlier descriptor, so calling the extension method twice
/// on one collection adds every registration again, and IEnumerable consumers would then receive
/// each parser or part twice. When an interface with several registrations is resolved as a single
/// service rather than as IEnumerable, the container returns the last one added. Resolving
/// IFieldProcessor alone gives MethodFieldProcessor, IFieldInitializer gives
/// PrecodedFieldInitializer, and IExactTagParser gives BrirariaMetaTagParser. Adding a registration
/// after these lines therefore changes what a single-service consumer receives.
/// </summary>
public static class BrirariaHtmlParsingExtensions
{
    /// <summary>
    /// Several implementations share one interface here (IExactTagParser, IMetaTagParserPart,
    /// IAttributeParser, IFieldFormatterPart, IMethodFieldProcessorPart), so consumers that take
    /// IEnumerable&lt;T&gt; receive them in the order they are registered below. Reordering these
    /// lines may change which parser or part is tried first. Some types are registered under more
    /// than one interface, for example DataExpressionsMetaTagParserPart,
    /// BrirariaPluginMetaTagParser, BrirariaMetaLayoutPageConditionalTagParserPart, the method
    /// processor parts and BrirariaReportMetaStyleAfterContentTagExtender. Each of those
    /// registrations is its own scoped descriptor, so each interface resolves its own instance
    /// within a scope rather than sharing one object. FieldFormatter is registered both as itself
    /// and as IFieldProcessor, and these are also two separate scoped instances.
    /// </summary>
    public static void AddBrirariaHtmlParsingServices(this IServiceCollection services) => services
        .AddScoped<IDocumentParser, DocumentParser>()
        .AddScoped<IExactTagParser, BrirariaTagParser>()
        .AddScoped<IExactTagParser, BrirariaReportTagParser>()
        .AddScoped<IExactTagParser, BrirariaReportHeaderTagParser>()
        .AddScoped<IExactTagParser, BrirariaReportFooterTagParser>()
        .AddScoped<IExactTagParser, AbsoluteElementTagParser>()
        .AddScoped<IExactTagParser, BrirariaReportBodyTagParser>()
        .AddScoped<IExactTagParser, ImgTagParser>()
        .AddScoped<IExactTagParser, TableCombinedIterationTagParser>()
        .AddScoped<IExactTagParser, TableIterationTagParser>()
        .AddScoped<IExactTagParser, TBodyIterationTagParser>()
        .AddScoped<IExactTagParser, TrIterationTagParser>()
        .AddScoped<IExactTagParser, BrirariaPageNumberTagParser>()
        .AddScoped<IExactTagParser, BrirariaReportMetaTagParser>()
        .AddScoped<IExactTagParser, BrirariaReportMetaStyleTagParser>()

        // Meta
        .AddScoped<IExactTagParser, BrirariaPluginMetaTagParser>()
        .AddScoped<IExactTagParser, BrirariaMetaTagParser>()
        .AddScoped<IMetaTagParserPart, BrirariaMetaDataBindingTagParserPart>()
        .AddScoped<IMetaTagParserPart, BrirariaMetaLayoutPageTagParserPart>()
        .AddScoped<IMetaTagParserPart, BrirariaMetaLayoutPageConditionalTagParserPart>()
        .AddScoped<IMetaTagParserPart, BrirariaMetaLayoutHeaderTagParserPart>()
        .AddScoped<IMetaTagParserPart, BrirariaMetaLayoutFooterTagParserPart>()
        .AddScoped<IMetaTagParserPart, DataVariablesMetaTagParserPart>()
        .AddScoped<IMetaTagParserPart, DataExpressionsMetaTagParserPart>()
        .AddScoped<IMetaTagParserPart, BrirariaMetaFontTagParserPart>()
        .AddScoped<IMetaValidationLogicPart, DataExpressionsMetaTagParserPart>()
        .AddScoped<IMetaValidationLogicPart, BrirariaPluginMetaTagParser>()
        .AddScoped<IMetaValidationLogicPart, BrirariaMetaLayoutPageConditionalTagParserPart>()
        .AddScoped<ITagParser, AnyTagParser>()

        // Attribute
        .AddScoped<IAttributeParser, DataBindAttributeParser>()
        .AddScoped<IAttributeParser, DataBindIteratorAttributeParser>()
        .AddScoped<IAttributeParser, DataBindTableIteratorAttributeParser>()
        .AddScoped<IAttributeParser, DataBindCounterAttributeParser>()
        .AddScoped<IAttributeParser, DataBindIteratorAmountAttributeParser>()
        .AddScoped<IAttributeParser, DataBindIteratorDividerAttributeParser>()
        .AddScoped<IAttributeParser, DataBindConditionAttributeParser>()
        .AddScoped<IAttributeParser, CalculatableStyleAttributeParser>()
        .AddScoped<IAttributeParser, StyleAttributeParser>()
        .AddScoped<IAttributeParser, PageBreakAttributeParser>()

        // Extender
        .AddScoped<ITagParserExtendersFactory, TagParserExtendersFactory>()
        .AddScoped<ITagParserExtender, BrirariaReportMetaAfterTagExtender>()
        .AddScoped<ITagParserExtender, BrirariaReportMetaStyleAfterContentTagExtender>()

        // FieldParser
        .AddScoped<IFieldCallManager, FieldCallManager>()
        .AddScoped<IFieldInitializer, DefaultFieldInitializer>()
        .AddScoped<IFieldInitializer, PrecodedFieldInitializer>()
        .AddScoped<FieldFormatter>()
        .AddScoped<IFieldProcessor, FieldFormatter>()
        .AddScoped<IFieldFormatterPart, DateBindFormatterPart>()
        .AddScoped<IFieldFormatterPart, BoolBindFormatterPart>()
        .AddScoped<IFieldFormatterPart, DoubleBindFormatterPart>()
        .AddScoped<IFieldFormatterPart, SubstringBindFormatterPart>()
        .AddScoped<IFieldFormatterPart, ImgFormatterPart>()
        .AddScoped<IFieldProcessor, MethodFieldProcessor>()
        .AddScoped<IMethodFieldProcessorPart, TakeMethodFieldProcessorPart>()
        .AddScoped<IMethodFieldProcessorPart, SkipMethodFieldProcessorPart>()
        .AddScoped<IMethodFieldProcessorPart, LengthMethodFieldProcessorPart>()
        .AddScoped<IMethodFieldProcessorPart, FirstOrDefaultMethodFieldProcessorPart>()
        .AddScoped<IMethodFieldProcessorPart, LastOrDefaultMethodFieldProcessorPart>()
        .AddScoped<IMethodFieldProcessorPart, WhereMethodFieldProcessorPart>()
        .AddScoped<IFieldModifierProcessor, TakeMethodFieldProcessorPart>()
        .AddScoped<IFieldModifierProcessor, SkipMethodFieldProcessorPart>()
        .AddScoped<IFieldModifierProcessor, LengthMethodFieldProcessorPart>()
        .AddScoped<IFieldModifierProcessor, FirstOrDefaultMethodFieldProcessorPart>()
        .AddScoped<IFieldModifierProcessor, LastOrDefaultMethodFieldProcessorPart>()
        .AddScoped<IFieldModifierProcessor, WhereMethodFieldProcessorPart>()

        // PreRenderActions
        .AddScoped<IPreRenderAction, BrirariaReportMetaStyleAfterContentTagExtender>()
        ;
}
