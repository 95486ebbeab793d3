/*
 * Formats a double as a short display string: tiny values get metric prefixes, mid-range values
 * get plain decimals, and large values get thousands-based suffixes.
 */
namespace Maskito.Model;

public static class ExtensionMethods
{
    public static string ToNiceString(this double value)
    {
        // Zero and every negative value print "0".
        if (value <= double.Epsilon)
        {
            return "0";
        }

        if (value < 0.001D)
        {
            string[] SmallPrefixes = ["m", "μ", "n", "p", "f"];

            int prefixIndex = 0;
            double displayValue = value * 1000.0D;
            // Scales by 1000 per step until the value reaches 1, so 0.0000025 becomes 2.5 at the
            // second prefix and prints "2.5μ". Anything still below 1 after the last prefix prints
            // "0".
            while (displayValue < 1.0D && prefixIndex < SmallPrefixes.Length)
            {
                displayValue *= 1000.0D;
                prefixIndex++;
            }

            if (prefixIndex < SmallPrefixes.Length)
            {
                return $"{displayValue:0.0}{SmallPrefixes[prefixIndex]}";
            }

            return "0";
        }
        else if (value < 1D)
        {
            return value.ToString("0.###");
        }
        else if (value < 1000.0D)
        {
            return value.ToString("0.#");
        }

        string[] Prefixes = ["", "K", "M", "B", "T", "Qa", "Qi", "Sx", "Sp", "Oc", "No"];

        int index = 0;
        double displayValueBig = value;

        // Divides by 1000 per suffix, so 1,234,567 becomes 1.234567 with "M" and prints "1.2M".
        // Past the last suffix the number keeps growing instead.
        while (displayValueBig >= 1000.0D && index < Prefixes.Length - 1)
        {
            displayValueBig /= 1000.0D;
            index++;
        }

        return $"{displayValueBig:0.0}{Prefixes[index]}";
    }
}
