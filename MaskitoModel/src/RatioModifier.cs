/*
 * A catalogue entry that adjusts one parameter, buyable Levels times.
 */
namespace Maskito.Model;

public enum RatioModifierOperation
{
    Multiply,
    Add,
}

public class RatioModifier
{
    public MosquitoParameterType ParameterType { get; set; }
    public double Value { get; set; }
    public RatioModifierOperation Op { get; set; } = RatioModifierOperation.Multiply;
    public required string Description { get; set; }
    [Obsolete("Use DisplayName property instead")]
    public string? Name { get; set; }
    public int Levels { get; set; } = 1;
    public double Cost { get; set; }
    public string? DisplayName { get; set; }

    /// <summary>
    /// Scales the base cost by 1.2 per level already bought, so a cost of 100 at level 2 is priced
    /// at 144.
    /// </summary>
    public ModifierInstance GetInstanceAtLevel(int level, int index)
    {
        return new ModifierInstance
        {
            Index = index,
            Level = level,
            Cost = Cost * Math.Pow(1.2, level),
            Modifier = this,
        };
    }
}
