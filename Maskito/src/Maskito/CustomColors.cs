/*
 * Holds a palette of named RGB colors as shared static fields; Button draws enabled title text in
 * SunflowerGold and enabled description text in BananaCream.
 */
using Microsoft.Xna.Framework;

namespace Maskito
{
    public static class CustomColors
    {
        public static Color BurntTangerine = new Color(227, 23, 10);
        public static Color MidnightViolet = new Color(45, 30, 47);
        public static Color Celadon = new Color(50, 174, 88);
        public static Color VanillaCustard = new Color(252, 246, 177);
        public static Color SunflowerGold = new Color(247, 179, 43);
        public static Color VintageLavender = new Color(143, 95, 149);
        public static Color BananaCream = new Color(251, 241, 137);
        public static Color Red = new Color(252, 0, 0);
    }
}
