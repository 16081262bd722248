/*
 * Tests the requisite rules one unit at a time: merging binding data, applying binding
 * customizations, translating storage type names, resolving data paths in RequisitesManager, and
 * reading Variable and ExpressionConstant from JSON. Small nested stubs stand in for
 * collaborators. NoDbAdapter offers no database, FixedProvider returns one fixed BindingData, and
 * FixedCustomization returns given models. CreateManagerAsync builds a manager over an Order,
 * Customer and Supplier graph and calls InitializeAsync, which path lookups need first.
 */
using System.Text.Json;
using Briraria.Platform.AppCache.Model;
using Briraria.Platform.Metadata;
using Briraria.Platform.PrintService.Expressions;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter;
using Briraria.Platform.PrintService.Render.Data;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Requisites.Utils;
using Briraria.Platform.PrintService.Serialization;
using Briraria.Platform.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Briraria.Platform.PrintService.Tests;

/// <summary>
/// Правила реквизитов: слияние данных привязки, перевод типов отображения, разбор путей данных шаблона,
/// чтение переменных шаблона.
/// </summary>
public class RequisitesTests
{
    /// <summary>
    /// Exposes no database and no model. Localization returns the column name when one is given and
    /// the table name otherwise, and descriptions are always null, so the manager works only from
    /// provider data.
    /// </summary>
    private sealed class NoDbAdapter : ITargetDbAdapter
    {
        public IDbContext Db => null;
        public DbModel Model => null;
        public string TryLocalizeName(string tableName, string? columnName = null) => columnName ?? tableName;
        public string? TryGetDescription(string tableName, string? columnName = null) => null;
    }

    /// <summary>
    /// Reports a single model type name, Order by default, and returns the same BindingData for any
    /// requested type, with no unclaimed static models. The modelType parameter lets two providers
    /// differ only in letter case.
    /// </summary>
    private sealed class FixedProvider(BindingData data, string modelType = "Order") : IBindingDataProvider
    {
        public IReadOnlyList<string> ModelTypeNames => [modelType];

        public Task<(BindingData? RootBindingData, ExtendedModel[] UnclaimedStaticModels)> GetRequisitesAsync(string modelType, CancellationToken cancellationToken = default)
            => Task.FromResult<(BindingData?, ExtendedModel[])>((data, []));
    }

    /// <summary>
    /// objectId names the model or enum that an Object or Enum property points at; the merge and
    /// exclusion rules below depend on it.
    /// </summary>
    private static ModelProperty Prop(string id, PropertyType type = PropertyType.String, string? objectId = null, string? title = null)
        => new(id) { Type = type, ObjectId = objectId, Title = title };

    [Fact]
    public void Merge_ExcludedModelTypes_RemoveTheModelsAndOnlyPropertiesPointingAtThem()
    {
        // The main set has an Order with a titled Number property and nothing else, so the merge
        // must fill Order's remaining shape from the secondary set.
        var main = new BindingData { Models = [new Model("Order") { Properties = [new ModelProperty("Number") { Title = "Номер" }] }] };
        // Supplier is reachable from two places, Order.Supplier and Customer.Supplier. This lets
        // the test check that exclusion strips references from both models.
        var secondary = new BindingData
        {
            Models =
            [
                new Model("Order")
                {
                    Title = "Заказ",
                    Properties =
                    [
                        Prop("Id", PropertyType.Int), Prop("Number", title: "Number"), Prop("Date", PropertyType.Date),
                        Prop("Customer", PropertyType.Object, "Customer"), Prop("Supplier", PropertyType.Object, "Supplier"),
                        Prop("Status", PropertyType.Enum, "OrderStatus"),
                    ]
                },
                new Model("Customer") { Properties = [Prop("Name"), Prop("Supplier", PropertyType.Object, "Supplier")] }, new Model("Supplier"),
            ]
        };

        // The exclusion list says supplier in lower case while the model id is Supplier. The
        // assertions below show that the match ignores case.
        var merged = RequisitesMerger.Merge(main, secondary, ["supplier"]);
        // With no secondary set, the exclusion still applies to the single set passed in.
        var alone = RequisitesMerger.Merge(secondary, null, ["supplier"]);

        // Only Supplier is removed. Customer is still referenced through an Object property but is
        // not excluded, so it stays.
        Assert.Equal(["Customer", "Order"], merged.Models.Select(m => m.Id).Order());
        var order = merged.Models.Single(m => m.Id == "Order");
        // Main's Order has no title, so the secondary title fills it.
        Assert.Equal("Заказ", order.Title);
        // Of the six secondary properties only Supplier disappears. The Status enum points at
        // OrderStatus, which is not excluded, so it stays.
        Assert.Equal(["Customer", "Date", "Id", "Number", "Status"], order.Properties.Select(p => p.Id).Order());
        // Main wins: its title stays; its missing type shape comes whole from secondary.
        var number = order.Properties.Single(p => p.Id == "Number");
        Assert.Equal(("Номер", PropertyType.String), (number.Title, number.Type));
        // Модель одной стороны, как и модель без второго набора, тоже теряет свойства, указывающие на исключенные модели.
        Assert.Equal(["Name"], merged.Models.Single(m => m.Id == "Customer").Properties.Select(p => p.Id));
        // The standalone merge also keeps Customer and Order and drops any property whose ObjectId
        // is Supplier.
        Assert.Equal(["Customer", "Order"], alone.Models.Select(m => m.Id).Order());
        Assert.DoesNotContain(alone.Models.SelectMany(m => m.Properties), p => p.ObjectId == "Supplier");
    }

    /// <summary>
    /// Whatever type is asked for, it returns one customization named Invoice holding the given
    /// models. GetModelName returns null for every id.
    /// </summary>
    private sealed class FixedCustomization(params Model[] models) : IBindingCustomizationProvider
    {
        public int Order { get; set; }

        public Task<BindingDataCustomization[]> GetBindingCustomizationAsync(string type, CancellationToken cancellationToken = default)
            => Task.FromResult<BindingDataCustomization[]>([new BindingDataCustomization("Invoice") { Models = models }]);

        public string? GetModelName(string modelId, bool multiple = false) => null;
    }

    [Fact]
    public async Task BindingData_CustomizedRootWithoutProperties_AndStaticModels()
    {
        // ActivatorUtilities resolves the provider's other dependencies from the scope; only the
        // customization is passed explicitly.
        using var scope = TestServices.CreateScope();
        Task<(BindingData? RootBindingData, ExtendedModel[] UnclaimedStaticModels)> GetAsync(params Model[] models) =>
            ActivatorUtilities.CreateInstance<DefaultBindingDataProvider>(scope.ServiceProvider, new FixedCustomization(models)).GetRequisitesAsync("Invoice");

        // The root model's Properties is left unset. The provider still returns the root as the
        // only model.
        var (alone, _) = await GetAsync(new ExtendedModel("Invoice"));
        // A static model holding an Object property that points at Customer brings the Customer
        // model into the root binding data.
        var (withStatic, _) = await GetAsync(new ExtendedModel("Invoice") { Properties = [] },
            new ExtendedModel("Top") { IsStatic = true, Properties = [Prop("Customer", PropertyType.Object, "Customer")] });
        // A static virtual model derived from Order is not attached to the root; it comes back in
        // the unclaimed static list.
        var (_, statics) = await GetAsync(new ExtendedModel("Invoice") { Properties = [] },
            new VirtualModel("OrderView") { SourceModelId = "Order", DeriveProperties = true, IsStatic = true });

        Assert.Equal(["Invoice"], alone!.Models.Select(m => m.Id));
        Assert.Contains("Customer", withStatic!.Models.Select(m => m.Id));
        Assert.Equal(["OrderView"], statics.Select(m => m.Id));
    }

    /// <summary>
    /// Each row gives a storage type name, the expected PropertyType and the expected ControlType.
    /// Guid becomes String shown as TextArea, and a byte array becomes Image with no control.
    /// </summary>
    [Theory]
    [InlineData("System.Int64", PropertyType.Int, ControlType.NumberInt)]
    [InlineData("System.Decimal", PropertyType.Double, ControlType.NumberDouble)]
    [InlineData("Date", PropertyType.Date, ControlType.Date)]
    [InlineData("System.String", PropertyType.String, ControlType.Text)]
    [InlineData("System.Guid", PropertyType.String, ControlType.TextArea)]
    [InlineData("System.Boolean", PropertyType.Bool, ControlType.Checkbox)]
    [InlineData("System.Byte[]", PropertyType.Image, null)]
    public void Translate_MapsStorageTypeToPropertyAndControl(string hbmType, PropertyType type, ControlType? control)
    {
        // The enum list only contains OrderStatus, and none of these type names matches it, so
        // ObjectId must stay null.
        var translated = new HbmTypeTranslator().Translate(new HbmType { name = hbmType }, [new EnumData("OrderStatus")]);

        Assert.Equal((type, control, (string?)null), (translated.Type, translated.ControlType, translated.ObjectId));
    }

    [Fact]
    public void Translate_KnownEnumNameWinsIgnoringCase()
    {
        // The name differs from the known enum only by a namespace prefix and letter case. It
        // still maps to Enum with a Select control, and ObjectId uses the enum's own spelling.
        var translated = new HbmTypeTranslator().Translate(new HbmType { name = "Briraria.Platform.BusinessModel.orderstatus" }, [new EnumData("OrderStatus")]);

        Assert.Equal((PropertyType.Enum, ControlType.Select, "OrderStatus"), (translated.Type, translated.ControlType, translated.ObjectId));
    }

    /// <summary>
    /// Customer has a dotted property id, Address.City, and Supplier has no property list at all.
    /// The options allow only Order, and InitializeAsync("Order") must run before any path lookup.
    /// </summary>
    private static async Task<RequisitesManager> CreateManagerAsync()
    {
        var data = new BindingData
        {
            Models =
            [
                new Model("Order") { Properties = [Prop("Number"), Prop("Customer", PropertyType.Object, "Customer"), Prop("Supplier", PropertyType.Object, "Supplier")] },
                new Model("Customer") { Properties = [Prop("Name"), Prop("Address.City")] }, new Model("Supplier"),
            ]
        };
        var manager = new RequisitesManager(new NoDbAdapter(), new HbmTypeTranslator(), new FieldFormatter(),
            Options.Create(new RequisitesGenerationOptions { AllowedModelTypes = ["Order"] }), [new FixedProvider(data)]);
        await manager.InitializeAsync("Order");
        return manager;
    }

    /// <summary>
    /// Each row gives a path, the model it resolves to, and the property chain written as Id:Type
    /// joined by slashes. The second row shows that model and property names match ignoring case
    /// but come back in their stored case.
    /// </summary>
    [Theory]
    [InlineData("Order", "Order", "")]
    [InlineData("order.NUMBER", "Order", "Number:String")]
    [InlineData("Order.Customer.Name", "Order", "Customer:Object/Name:String")]
    // A dotted property id: its leading piece becomes a synthetic object step, the stored id keeps its whole name.
    [InlineData("Order.Customer.Address.City", "Order", "Customer:Object/Address:Object/City:String")]
    public async Task GetDataPathRequisites_ResolvesModelAndPropertyChain(string path, string model, string chain)
    {
        var manager = await CreateManagerAsync();

        var (resolvedModel, props) = manager.GetDataPathRequisites(path);

        Assert.Equal(model, resolvedModel.Id);
        // props may be null, and a path naming only the model yields an empty chain, so join over
        // an empty sequence gives an empty string.
        Assert.Equal(chain, string.Join("/", props?.Select(p => $"{p.Id}:{p.Type}") ?? []));
        // Resolving the dotted path does not rewrite the stored model: Customer still lists
        // Address.City as one property id.
        Assert.True(manager.TryGetModelInfo("Customer", out var customer));
        Assert.Equal(["Name", "Address.City"], customer.Properties.Select(p => p.Id));
    }

    /// <summary>
    /// The rows cover an unknown model, an unknown property, a step past a String property, and a
    /// step into a model with no properties.
    /// </summary>
    [Theory]
    [InlineData("Invoice.Number")]
    [InlineData("Order.Missing")]
    [InlineData("Order.Number.Length")]
    [InlineData("Order.Supplier.Name")] // модель без списка свойств
    public async Task GetDataPathRequisites_UnknownPathThrows(string path)
    {
        var manager = await CreateManagerAsync();

        // For the same path, the Try form returns false and the throwing form raises
        // InvalidOperationException.
        Assert.False(manager.TryGetDataPathRequisites(path, out _));
        Assert.Throws<InvalidOperationException>(() => manager.GetDataPathRequisites(path));
    }

    [Theory]
    // A plain variable's values take its type; a requisite's value is its path, its default keeps the array shape.
    [InlineData("""{"Name":"n","Type":"Int","IsArray":true,"IsRequisite":false,"ObjectId":null,"Value":[1,2],"DefaultValue":[3]}""", "Int32[]:1,2", "Int32[]:3")]
    // Members come in any order, any case; missing ones keep their defaults.
    [InlineData("""{"value":"2024-05-01T00:00:00","Name":"n","Type":"Date"}""", "DateTime:05/01/2024 00:00:00", "")]
    [InlineData("""{"Name":"n","Type":null,"IsArray":true,"IsRequisite":true,"ObjectId":null,"Value":"Order.Number","DefaultValue":["a"]}""", "String:Order.Number", "String[]:a")]
    public void Variable_ValuesAreReadByDeclaredType(string json, string value, string defaultValue)
    {
        // Turns a value into text of the form type name, colon, values. Arrays show their element
        // type with Nullable unwrapped, so int?[] and int[] both appear as Int32[]. IFormattable
        // values use the invariant culture, so a DateTime prints month first on any machine. Null
        // gives an empty string.
        static string Describe(object? v) => v switch
        {
            null => "",
            Array a => $"{(Nullable.GetUnderlyingType(a.GetType().GetElementType()!) ?? a.GetType().GetElementType()!).Name}[]:{string.Join(",", a.Cast<object>())}",
            IFormattable f => $"{v.GetType().Name}:{f.ToString(null, System.Globalization.CultureInfo.InvariantCulture)}",
            _ => $"{v.GetType().Name}:{v}",
        };

        // No serializer options are passed, so these results come from how Variable itself is
        // read.
        var variable = JsonSerializer.Deserialize<Variable>(json)!;

        Assert.Equal(("n", value, defaultValue), (variable.Name, Describe(variable.Value), Describe(variable.DefaultValue)));
    }

    [Fact]
    public void Manager_SameModelTypeOfTwoProvidersDifferingInCase_IsRejected()
    {
        // The two providers declare Order and order. Because the names differ only in case, the
        // constructor throws instead of keeping both.
        Assert.Throws<InvalidOperationException>(() => new RequisitesManager(new NoDbAdapter(), new HbmTypeTranslator(), new FieldFormatter(),
            Options.Create(new RequisitesGenerationOptions()), [new FixedProvider(new BindingData()), new FixedProvider(new BindingData(), "order")]));
    }

    [Fact]
    public void JsonReaderValues_OfCharAndNativeIntegers_KeepTheirTypes()
    {
        var reader = new Utf8JsonReader("[\"a\",-5,6]"u8);
        // The first Read enters the array; the second moves onto the string "a".
        reader.Read();
        reader.Read();
        // The one-character string becomes a char. The reader then moves to -5, read as nint, and
        // to 6, read as nuint.
        var c = BaseJsonConverter<Variable>.GetReaderValue<char>(ref reader, JsonSerializerOptions.Default);
        reader.Read();
        var n = BaseJsonConverter<Variable>.GetReaderValue<nint>(ref reader, JsonSerializerOptions.Default);
        reader.Read();
        var u = BaseJsonConverter<Variable>.GetReaderValue<nuint>(ref reader, JsonSerializerOptions.Default);

        Assert.Equal(('a', (nint)(-5), (nuint)6), (c, n, u));
    }

    [Fact]
    public void ConstantConverter_ObjectEndingEarly_LeavesNextObjectWhole()
    {
        // The first object stops after Type. Its Value must be null, and the converter must leave
        // the reader at that object's end so the second object is still read whole with Value 5.
        var options = new JsonSerializerOptions { Converters = { new ExpressionConstantConverter() } };

        var constants = JsonSerializer.Deserialize<ExpressionConstant[]>("""[{"Type":"Int"},{"Type":"Int","ObjectId":null,"IsArray":false,"Value":5}]""", options)!;

        Assert.Equal([null, 5], constants.Select(c => c.Value));
    }

    [Fact]
    public void Variable_WithoutTypeThatIsNoRequisite_IsRejected()
    {
        // With Type null and IsRequisite false there is no type to read Value by, so reading
        // fails. The theory above shows that IsRequisite true with Type null is accepted and read
        // as String.
        Assert.ThrowsAny<InvalidOperationException>(() => JsonSerializer.Deserialize<Variable>(
            """{"Name":"n","Type":null,"IsArray":false,"IsRequisite":false,"ObjectId":null,"Value":1,"DefaultValue":null}"""));
    }
}
