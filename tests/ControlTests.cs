/*
 * Checks two UI helpers in isolation: a Button must call its callback only on a fresh press inside
 * its rectangle while enabled, and ToNiceString must format doubles with metric prefixes.
 */
using Maskito.Model;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Maskito.Tests;

public class ControlTests
{
    [Fact]
    public void ButtonFiresOnceOnThePressEdgeInsideItsBounds()
    {
        int clicks = 0;
        var button = new Button(new Rectangle(10, 10, 100, 50), "Go", () => clicks++);
        var released = new MouseState();
        var pressed = new MouseState(0, 0, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);

        // Pressed now after released before, at a point inside the rectangle spanning 10..110 by
        // 10..60: the only call that counts.
        button.Update(new Point(50, 30), pressed, released);
        button.Update(new Point(50, 30), pressed, pressed);
        // x=200 lies past the right edge at 110, and (-1,-1) lies before the top-left corner, so
        // neither press edge clicks.
        button.Update(new Point(200, 30), pressed, released);
        button.Update(new Point(-1, -1), pressed, released);
        button.Enabled = false;
        button.Update(new Point(50, 30), pressed, released);

        Assert.Equal(1, clicks);
    }

    [Fact]
    public void ToNiceStringUsesMetricPrefixes()
    {
        Assert.Equal("0", 0D.ToNiceString());
        Assert.Equal("2.5μ", 0.0000025.ToNiceString());
        Assert.Equal("0", 1e-20.ToNiceString());
        Assert.Equal("0.25", 0.25.ToNiceString());
        Assert.Equal("999", 999D.ToNiceString());
        // 12345 keeps one decimal as 12.3K, and 2e6 likewise keeps ".0".
        Assert.Equal("12.3K", 12345D.ToNiceString());
        Assert.Equal("2.0M", 2e6.ToNiceString());
    }
}
