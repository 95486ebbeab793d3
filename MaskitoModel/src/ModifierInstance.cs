/*
 * A priced offer for one modifier entry at a given level.
 */
namespace Maskito.Model;

public struct ModifierInstance
{
    public int Index { get; set; }
    public int Level { get; set; }
    public double Cost { get; set; }
    public RatioModifier Modifier { get; set; }
}
