/*
 * Loads the modifier catalogue once, on first use, from constants/modifiers.json beside the
 * assembly, and sorts it by ascending cost. Because this happens in the static constructor, a
 * missing or empty file surfaces as a TypeInitializationException. Enum fields are read from their
 * names.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Maskito.Model;

public class Modifiers
{
    public static List<RatioModifier> ModifiersInOrder { get; }

    private static readonly string path;

    static Modifiers()
    {
        path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "", "constants", "modifiers.json");
        ModifiersInOrder = LoadModifiers();
    }

    private static List<RatioModifier> LoadModifiers()
    {
        if (!File.Exists(path))
        {
            throw new FileNotFoundException("Modifier json not found");
        }

        string json = File.ReadAllText(path);
        if (string.IsNullOrEmpty(json))
        {
            throw new FileLoadException("Couldn't load the modifier json file");
        }

        List<RatioModifier> modifiersFromJson = JsonSerializer.Deserialize<List<RatioModifier>>(json, new JsonSerializerOptions()
        {
            Converters = { new JsonStringEnumConverter() }
        })!;

        // OrderBy is stable, so entries of equal cost keep their file order.
        return modifiersFromJson.OrderBy(m => m.Cost).ToList();
    }
}
