/*
 * Boots the real Game1 and drives it the way a player would. Private fields such as the game
 * state, buttons and sliders are fetched by reflection. Buttons are clicked through their own
 * Update, and sliders are moved through a SetValue method found at run time. Each test starts a
 * fresh game and disposes it, so state never carries over between tests.
 */
using System.Reflection;
using Maskito.Model;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Maskito.Tests;

// Runs the real game window: needs a display (the README runs the tests under xvfb-run).
public class Game1Tests
{
    private static readonly MouseState Released = new();
    /// <summary>
    /// Only the left button is down; Press pairs it with the released default as the previous
    /// state, so each call is exactly one press edge.
    /// </summary>
    private static readonly MouseState Pressed = new(0, 0, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);

    /// <summary>
    /// A misspelled or renamed field makes GetField return null and the call throw, failing the
    /// test rather than reading nothing.
    /// </summary>
    private static T Field<T>(Game1 game, string name) =>
        (T)typeof(Game1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(game)!;

    private static Game1 Start()
    {
        var game = new Game1();
        // One frame is enough for MonoGame to initialize the game and load its content, which the
        // loading test relies on.
        game.RunOneFrame();
        return game;
    }

    private static void Press(Button button) => button.Update(button.Bounds.Center, Pressed, Released);

    /// <summary>
    /// The slider is only reachable as object, so SetValue is looked up on its runtime type.
    /// </summary>
    private static void Slide(object slider, double value) => slider.GetType().GetMethod("SetValue")!.Invoke(slider, [value, true]);

    [Fact]
    public void StartsLoadingTheFontTexturesAndUpgrades()
    {
        using var game = Start();
        var state = Field<GameState>(game, "_gameState");

        Assert.NotNull(Field<SpriteFont>(game, "_font"));
        var textures = typeof(Game1).GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
            .Where(f => f.FieldType == typeof(Texture2D) && f.Name != "_pixel")
            .Select(f => f.GetValue(game));
        // Ten texture fields, not counting _pixel, must be loaded.
        Assert.Equal(10, textures.Count(t => t != null));
        Assert.NotEmpty(state.ParaModifiers);

        // A fed colony shows every counter, down to "μ" amounts, and the upgrade offers.
        state.Parameters[MosquitoParameterType.BloodProductionPerDay] = 1;
        state.Parameters[MosquitoParameterType.NectarProductionPerDay] = 1;
        state.Add(MosquitoStage.Female, 1);
        state.StepADay();
        game.RunOneFrame();
        game.RunOneFrame();
        // Two frames run after the day step, and the button list must then hold one button per
        // offered upgrade.
        Assert.Equal(state.AvailableModifiers.Count, Field<System.Collections.IList>(game, "_modifierButtons").Count);
    }

    [Fact]
    public void DonatingMovesBloodFromTheBodyUntilTheReserve()
    {
        using var game = Start();
        var state = Field<GameState>(game, "_gameState");
        var donate = Field<Button>(game, "_donateBloodBtn");

        // Each press moves 0.1 from body blood, starting at 5, into storage.
        Press(donate);
        Assert.Equal(0.1, state.BloodStorage, 9);
        Assert.Equal(4.9, state.BloodInBody, 9);

        // Thirty more presses would move 3, but transfers stop once the body is down to 3: twenty
        // presses in total reach that point, and the remaining eleven change nothing.
        for (int i = 0; i < 30; i++) Press(donate);
        Assert.Equal(2, state.BloodStorage, 9);
        Assert.Equal(3, state.BloodInBody, 9);
    }

    [Fact]
    public void BuyingAnEggCostsBloodFromStorage()
    {
        using var game = Start();
        var state = Field<GameState>(game, "_gameState");
        var buyEgg = Field<Button>(game, "_buyEggBtn");

        // A fresh game has too little stored blood, so this press adds no egg.
        Press(buyEgg);
        Assert.Equal(0, state.GetCounter(MosquitoStage.Egg));

        state.BloodStorage = 0.015;
        // An egg costs 0.01: 0.015 buys one and leaves 0.005, so the second press buys nothing.
        Press(buyEgg);
        Press(buyEgg);
        Assert.Equal(1, state.GetCounter(MosquitoStage.Egg));
        Assert.Equal(0.005, state.BloodStorage, 9);
    }

    [Fact]
    public void HarvestSliderClampsSnapsAndSetsTheRatio()
    {
        using var game = Start();
        var state = Field<GameState>(game, "_gameState");
        object slider = Field<object>(game, "_harvestSlider");

        // Values are clamped into 0..1 and snapped to 0.01 steps, so 0.234 lands on 0.23.
        Slide(slider, 1.7);
        Assert.Equal(1, state.Parameters[MosquitoParameterType.BloodHarvestingRatio]);
        Slide(slider, 0.234);
        Assert.Equal(0.23, state.Parameters[MosquitoParameterType.BloodHarvestingRatio], 9);
        Slide(slider, -1);
        Assert.Equal(0, state.Parameters[MosquitoParameterType.BloodHarvestingRatio]);
        // 1 / 0.35 is 2.86 steps: the top still snaps to 1, not to a third step at 1.05.
        slider.GetType().GetMethod("SetStep")!.Invoke(slider, [0.35]);
        Slide(slider, 1);
        Assert.Equal(1, state.Parameters[MosquitoParameterType.BloodHarvestingRatio]);
    }

    [Fact]
    public void PauseStopsTheDaysAndTheSpeedSliderShortensThem()
    {
        using var game = Start();
        var state = Field<GameState>(game, "_gameState");
        var instance = BindingFlags.NonPublic | BindingFlags.Instance;
        long DaysAfter(double milliseconds)
        {
            long day = state.DayCounter;
            // Calls the protected Update directly with a chosen elapsed time, bypassing the game
            // loop, and counts the days that passed.
            typeof(Game1).GetMethod("Update", instance)!.Invoke(game, [new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(milliseconds))]);
            return state.DayCounter - day;
        }

        // At the default speed, one second of elapsed time is one day.
        Assert.Equal(1, DaysAfter(1000));
        Press(Field<Button>(game, "_pauseBtn"));
        Assert.Equal(0, DaysAfter(5000));
        // Rebuilding the buttons must carry the paused state into the new pause label, so the
        // field is read again afterwards.
        typeof(Game1).GetMethod("BuildButtons", instance)!.Invoke(game, null);
        var pause = Field<Button>(game, "_pauseBtn");
        Assert.Equal("Resume", pause.Text);

        Press(pause);
        Assert.Equal("Pause", pause.Text);
        // 100 ms falls short of a day at normal speed; at speed 10 the same 100 ms is a full day.
        Assert.Equal(0, DaysAfter(100));
        Slide(Field<object>(game, "_timeSlider"), 10);
        Assert.Equal(1, DaysAfter(100));
    }
}
