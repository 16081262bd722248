/*
 * Reads and writes ModelsFilter values as JSON that names its concrete type. On first use, the
 * class collects every non-abstract ModelsFilter subclass in the filter's assembly, keyed by class
 * name with case ignored. Read buffers the object, finds the TypeName property without regard to
 * case, looks the name up and deserializes the object into that subclass. Write serializes the
 * runtime type, which carries TypeName first because of its JsonPropertyOrder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Briraria.Platform.PrintService.Localization;

namespace Briraria.Platform.PrintService.Render.Data.Filter;

/// <summary>
/// Конвертер JSON для <see cref="ModelsFilter"/>: конкретный тип фильтра выбирается по свойству <see cref="ModelsFilter.TypeName"/>.
/// </summary>
public class ModelsFilterConverter : JsonConverter<ModelsFilter>
{
    /// <summary>
    /// Известные типы фильтров по их имени.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, Type> FilterTypes = typeof(ModelsFilter).Assembly
        .GetTypes()
        .Where(t => !t.IsAbstract && typeof(ModelsFilter).IsAssignableFrom(t))
        .ToDictionary(t => t.Name, StringComparer.OrdinalIgnoreCase);

    /// <inheritdoc/>
    public override ModelsFilter Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // A JSON null yields a null filter.
        if (reader.TokenType == JsonTokenType.Null)
        {
            return null;
        }

        // ParseValue consumes the whole value and advances the reader past it, so the buffered
        // element can be read twice: once for the discriminator and once for the data.
        using var document = JsonDocument.ParseValue(ref reader);
        if (document.RootElement.ValueKind != JsonValueKind.Object)
        {
            throw new JsonException(Errors.JsonConverterCantDeserialize);
        }

        // Дискриминатор ищется без учёта регистра, чтобы принимать и camelCase.
        var typeName = document.RootElement.EnumerateObject()
            .Where(p => string.Equals(p.Name, nameof(ModelsFilter.TypeName), StringComparison.OrdinalIgnoreCase) && p.Value.ValueKind == JsonValueKind.String)
            .Select(p => p.Value.GetString())
            .FirstOrDefault();

        // A missing, non-string or unknown TypeName fails with JsonException.
        if (typeName == null || !FilterTypes.TryGetValue(typeName, out var filterType))
        {
            throw new JsonException(Errors.JsonConverterCantDeserialize);
        }

        // Passing the concrete type keeps this converter, which handles exactly ModelsFilter, from
        // being chosen again, so the call does not recurse.
        return (ModelsFilter)document.RootElement.Deserialize(filterType, options);
    }

    /// <inheritdoc/>
    public override void Write(Utf8JsonWriter writer, ModelsFilter value, JsonSerializerOptions options)
    {
        // Writing by value.GetType() avoids re-entering this converter for the same reason Read
        // does.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        // Сериализуется фактический тип фильтра вместе с его TypeName.
        JsonSerializer.Serialize(writer, value, value.GetType(), options);
    }
}
