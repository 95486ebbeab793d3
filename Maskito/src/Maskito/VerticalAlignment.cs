/*
 * Declares vertical alignment options: top, center or bottom.
 */
namespace Maskito
{
    public enum VerticalAlignment { Top, Center, Bottom }
}
