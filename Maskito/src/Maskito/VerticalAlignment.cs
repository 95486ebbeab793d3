using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Maskito
{
    /// <summary>
    /// Alignment choices for vertical placement: top, centred, or bottom.
    /// </summary>
    public enum VerticalAlignment { Top, Center, Bottom }
}
