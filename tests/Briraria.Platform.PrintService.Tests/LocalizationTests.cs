using System.Reflection;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Briraria.Platform.PrintService.Tests;

public class LocalizationTests
{
    // Every text resolves from the embedded resources: a wrong resource name or a missing key gives null.
    [Theory]
    [InlineData(typeof(Errors))]
    [InlineData(typeof(Messages))]
    [InlineData(typeof(RequisitesText))]
    public void EveryKeyHasText(Type resources)
    {
        var empty = resources.GetProperties(BindingFlags.Public | BindingFlags.Static)
            .Where(p => p.PropertyType == typeof(string))
            .Where(p => string.IsNullOrWhiteSpace((string?)p.GetValue(null)))
            .Select(p => p.Name)
            .ToArray();

        Assert.Empty(empty);
    }

    [Fact]
    public void FormattedTextsCarryTheirArguments()
    {
        var converter = string.Format(Errors.HasNoMatchConverter, "rpthtml", "tiff");
        Assert.Contains("rpthtml", converter);
        Assert.Contains("tiff", converter);

        var json = string.Format(Errors.JsonPropertyNotFoundOrReadEndedUnexpectedly, "FilterConverter", "ModelsFilter", "ids");
        Assert.All(new[] { "FilterConverter", "ModelsFilter", "ids" }, a => Assert.Contains(a, json));

        // UnknownDataModel is formatted with two arguments by the data-bind parser and with one by the requisites manager.
        Assert.Contains("Person", string.Format(Errors.UnknownDataModel, "Person"));
        Assert.Contains("span", string.Format(Errors.UnknownDataModel, "span", "Person"));

        Assert.Contains("disk full", string.Format(Messages.PrintExecutionDaemonFailed, new IOException("disk full")));
    }

    // The designer lists each formatter under its own name, not under the title of one of its arguments.
    [Fact]
    public void FormattersAreNamedApartFromTheirArguments()
    {
        using var scope = TestServices.CreateScope();

        Assert.All(scope.ServiceProvider.GetRequiredService<FieldFormatter>().GetDescriptors(),
            d => Assert.DoesNotContain(d.Name, d.Arguments?.Select(a => a.Title) ?? []));
    }
}
