/*
 * Mutable wrapper, so dictionary entries change without being replaced.
 */
namespace Maskito.Model;

public class ParameterValue
{
    public double Value { get; set; }

    public ParameterValue(double value)
    {
        Value = value;
    }
}
