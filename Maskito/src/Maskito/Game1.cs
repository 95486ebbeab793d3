/*
 * Runs a mosquito-farming simulation as a MonoGame game on a fixed 1800x900 virtual canvas, scaled
 * uniformly into the window with letterbox bars. Each frame, Update reads keyboard and mouse,
 * accumulates elapsed time, and calls GameState.StepADay once the step interval is reached. It
 * also rebuilds the modifier buttons when their count changes and feeds the buttons and sliders a
 * mouse position converted to virtual coordinates. Draw renders everything through _scaleMatrix,
 * so all layout numbers are virtual units. LoadContent must build the sliders before
 * RecalculateViewportAndScale, which places the time slider and rebuilds the buttons.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using Maskito.Model;
using System.Collections.Generic;
using System.Linq;

namespace Maskito
{
    /// <summary>
    /// Holds all UI state and the single GameState instance; the button and slider callbacks close
    /// over these fields, so they mutate game state directly.
    /// </summary>
    public class Game1 : Game
    {
        // Core XNA
        private GraphicsDeviceManager _graphics;
        /// <summary>
        /// Created in LoadContent; every drawing helper below assumes it exists, so nothing may
        /// draw before LoadContent has run.
        /// </summary>
        private SpriteBatch _spriteBatch;

        // Resources
        private SpriteFont _font;

        // Simple 1x1 pixel texture used to draw rectangles
        private Texture2D _pixel;

        // Virtual canvas
        private const int VirtualWidth = 1800;
        /// <summary>
        /// Every anchor helper and hard-coded coordinate in this class is measured against these
        /// two constants, not the real window size.
        /// </summary>
        private const int VirtualHeight = 900;

        // Scaling/state
        private Matrix _scaleMatrix = Matrix.Identity;
        /// <summary>
        /// The letterboxed area in real window pixels; WindowToVirtual treats any point outside it
        /// as off-canvas.
        /// </summary>
        private Rectangle _viewportRect = Rectangle.Empty;
        /// <summary>
        /// Uniform factor, the smaller of the horizontal and vertical ratios, so the whole canvas
        /// always fits inside the window.
        /// </summary>
        private float _scale = 1f;

        // Input
        private KeyboardState _prevKeyboard = Keyboard.GetState();
        /// <summary>
        /// Previous-frame states let the controls and the Space key react to transitions instead of
        /// to held buttons.
        /// </summary>
        private MouseState _prevMouse = Mouse.GetState();

        // Game state
        private readonly GameState _gameState = new GameState();
        /// <summary>
        /// Milliseconds gathered since the last simulation step; it grows only while not paused.
        /// </summary>
        private double _accumulatedTime = 0;
        /// <summary>
        /// Milliseconds per simulated day; the speed slider overwrites it with 1000 / speed.
        /// </summary>
        private double _stepInterval = 1000.0; // ms
        private bool _paused = false;

        /// <summary>
        /// Cost of one egg, deducted from BloodStorage by the buy button.
        /// </summary>
        const double EggBuyPrice = 0.01;

        // UI Elements
        private Button _buyEggBtn;
        private Button _donateBloodBtn;
        private Button _pauseBtn;
        private Slider _timeSlider;
        private Slider _harvestSlider;
        Texture2D _eggsSprite;
        Texture2D _larvaSprite;
        Texture2D _pupaSprite;
        Texture2D _maleSprite;
        Texture2D _femaleSprite;
        Texture2D _bloodBagSprite;
        Texture2D _animalsSprite;
        Texture2D _flowersSprite;
        Texture2D _bodySilhouetteSprite;
        Texture2D _bodyBloodSprite;
        /// <summary>
        /// Rebuilt by Update whenever its count differs from GameState.AvailableModifiers, and
        /// reused otherwise.
        /// </summary>
        private readonly List<ModifierButton> _modifierButtons = [];
        /// <summary>
        /// Selects which of the two layouts Draw renders; Update handles input the same way for
        /// both.
        /// </summary>
        bool useNewUi = true;

        /// <summary>
        /// Starts with a back buffer equal to the canvas, so the initial scale is 1 with no bars.
        /// </summary>
        public Game1()
        {
            _graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            IsMouseVisible = true;

            // Default window size = virtual canvas size
            _graphics.PreferredBackBufferWidth = VirtualWidth;
            _graphics.PreferredBackBufferHeight = VirtualHeight;
            // Resizing is allowed, which is why scaling is recomputed on every size change rather
            // than once.
            Window.AllowUserResizing = true;

            // keep scaling updated when resized
            Window.ClientSizeChanged += (_, __) => RecalculateViewportAndScale();
        }

        /// <summary>
        /// base.Initialize triggers LoadContent, which performs the first real scale computation.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            // Scale will be computed after graphics device is available.
        }

        /// <summary>
        /// Loads the font and all sprites, then builds the UI in an order the later steps depend
        /// on.
        /// </summary>
        protected override void LoadContent()
        {
            _spriteBatch = new SpriteBatch(GraphicsDevice);

            // Load font — this font must exist in Content and be added to the Content.mgcb as "Default"
            _font = Content.Load<SpriteFont>("Default");

            _eggsSprite = Content.Load<Texture2D>("Original/Eggs");
            _larvaSprite = Content.Load<Texture2D>("Original/Larva");
            _pupaSprite = Content.Load<Texture2D>("Original/Pupa");
            _maleSprite = Content.Load<Texture2D>("Original/Male");
            _femaleSprite = Content.Load<Texture2D>("Original/Female");
            _bloodBagSprite = Content.Load<Texture2D>("Original/BloodBag");
            _animalsSprite = Content.Load<Texture2D>("Original/Animals");
            _flowersSprite = Content.Load<Texture2D>("Original/Flowers");
            _bodySilhouetteSprite = Content.Load<Texture2D>("Original/Body_Empty");
            _bodyBloodSprite = Content.Load<Texture2D>("Original/Body_Full");

            // create 1x1 white pixel
            _pixel = new Texture2D(GraphicsDevice, 1, 1);
            // A white texel tinted by the draw colour gives solid rectangles of any colour.
            _pixel.SetData(new[] { Color.White });

            // Sliders come first because RecalculateViewportAndScale sets _timeSlider.Bounds when
            // the slider exists. Buttons are built inside that call and again on the next line.
            BuildSliders();
            RecalculateViewportAndScale();
            BuildButtons();
        }

        protected override void Update(GameTime gameTime)
        {
            var keyboard = Keyboard.GetState();
            // Escape exits immediately while held, without edge detection.
            if (keyboard.IsKeyDown(Keys.Escape)) Exit();
            // Space toggles only on the frame it goes from up to down, so holding it does not flip
            // the pause every frame.
            if (keyboard.IsKeyDown(Keys.Space) && _prevKeyboard.IsKeyUp(Keys.Space)) TogglePause();

            // If running, increase accumulated time
            if (!_paused) _accumulatedTime += gameTime.ElapsedGameTime.TotalMilliseconds;

            // Step simulation after interval
            if (_accumulatedTime >= _stepInterval)
            {
                // At most one day is stepped per frame, and the counter is reset to 0 rather than
                // reduced by the interval, so overshoot is dropped. For example, at 10x the
                // interval is 100 ms; with 16.67 ms frames a step fires on the sixth frame (100.02
                // ms), and the 0.02 ms is lost.
                _gameState.StepADay();
                _accumulatedTime = 0;
            }

            var mouse = Mouse.GetState();
            // Yields (-1,-1) when the cursor is over a letterbox bar.
            var mousePos = WindowToVirtual(mouse.Position);

            // Auto-update modifier buttons when required
            if (_modifierButtons?.Count != _gameState.AvailableModifiers?.Count)
            {
                _modifierButtons.Clear();

                int spacing = 0;
                // Iterates from the last modifier to the first while spacing counts up from 0, so
                // the last modifier sits lowest. With height 110 plus a 12 gap, spacing 0 gives y
                // = 900-110-24 = 766 and spacing 1 gives y = 644, leaving index 0 at the top of
                // the stack.
                for (int i = _gameState.AvailableModifiers.Count - 1; i >= 0; i--)
                {
                    var modInstance = _gameState.AvailableModifiers[i];
                    var modifier = modInstance.Modifier;

                    var width = 500;
                    var height = 110;
                    var rect = AnchorBottomRight(width, height, 24, 24 + spacing * (height + 12));
                    // Level is shown one-based against the total, e.g. Level 0 of 3 levels reads
                    // "1/3"; single-level modifiers show nothing.
                    string stepInfo = modifier.Levels > 1 ? $"{modInstance.Level + 1}/{modifier.Levels}" : "";
                    // The click handler captures this modInstance. It re-checks the storage,
                    // applies the modifier by its Index, removes the instance, then deducts the
                    // cost. The removal changes the count, so the next Update rebuilds the column.
                    var btn = new Button(rect, $"{modifier.DisplayName} ({modInstance.Cost.ToNiceString()}L) {stepInfo}", () =>
                    {
                        if (_gameState.BloodStorage >= modInstance.Cost)
                        {
                            _gameState.ApplyModifier(modInstance.Index);

                            _gameState.AvailableModifiers.Remove(modInstance);

                            _gameState.BloodStorage -= modInstance.Cost;
                        }
                    },
                    description: modifier.Description);

                    // The cost is cached beside the button so the enable check below does not need
                    // the instance.
                    _modifierButtons.Add(new ModifierButton { Button = btn, Modifier = modifier, Cost = modInstance.Cost });

                    spacing++;
                }
            }

            // Whenever we want to update collection values
            foreach (ModifierButton modifierButton in _modifierButtons)
            {
                // Re-evaluated every frame, so buttons grey out or light up as BloodStorage
                // changes even when the list itself is unchanged.
                modifierButton.Button.Enabled = _gameState.BloodStorage >= modifierButton.Cost;
            }

            // Left-side controls
            if (_gameState.HadBloodProduction && _gameState.HadNectarProduction)
                _buyEggBtn?.Update(mousePos, mouse, _prevMouse);

            _donateBloodBtn?.Update(mousePos, mouse, _prevMouse);

            // Right-side controls
            _pauseBtn?.Update(mousePos, mouse, _prevMouse);

            // The speed slider is always live, regardless of game progress.
            _timeSlider?.Update(mousePos, mouse, _prevMouse);

            // The harvest slider and the upgrades are shown only once blood has been had.
            if (_gameState.HadBlood)
            {
                _harvestSlider?.Update(mousePos, mouse, _prevMouse);

                foreach (ModifierButton modifierButton in _modifierButtons)
                {
                    modifierButton.Button.Update(mousePos, mouse, _prevMouse);
                }
            }

            // Saved after every control has run, so each control compared this frame against the
            // previous one.
            _prevKeyboard = keyboard;
            _prevMouse = mouse;

            base.Update(gameTime);
        }

        /// <summary>
        /// Every coordinate passed below is in virtual units; the batch matrix maps them to the
        /// window.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            var mouse = Mouse.GetState();
            // Computed again here for hover highlighting, independent of the value Update used.
            var mousePos = WindowToVirtual(mouse.Position);

            // The clear colour also serves as the panel colour used by DrawRect behind each icon.
            GraphicsDevice.Clear(CustomColors.MidnightViolet);

            // BEGIN with snapping sampler to avoid bluriness due to scaling with finite res
            _spriteBatch.Begin(
                SpriteSortMode.Deferred,
                null,
                SamplerState.PointClamp,   // crisp edges when scaling
                null,
                null,
                null,
                _scaleMatrix);

            // The newer layout with icons and counters; the else branch is a text-only layout.
            if (useNewUi)
            {
                int iconSize = 80;
                int textWidth = 100;
                int textHeight = 100;
                int spacingX = 20;
                int textOffset = 5;

                // Measuring "0" gives one line height, used to place each counter's text so its
                // bottom sits textOffset above the icon's bottom edge. With a 20-unit font,
                // countersBaseY = 80+100-5-20 = 155.
                int fontHeight = (int)_font.MeasureString("0").Y; // mosquitto text height
                int countersBaseY = iconSize + textHeight - textOffset - fontHeight;

                //Body
                _spriteBatch.Draw(_bodySilhouetteSprite, AnchorTopLeft(163, 244, 20, 300), Color.White);
                // Fill ratio of the body between MinBloodInBody and MaxBloodInBody, clamped to
                // 0..1. For example, min 1, max 5 and 3 in the body give 0.5.
                var bloodRatioInBody = float.Clamp((float)(_gameState.BloodInBody - _gameState.Parameters[MosquitoParameterType.MinBloodInBody]) /
                    ((float)_gameState.Parameters[MosquitoParameterType.MaxBloodInBody] - (float)_gameState.Parameters[MosquitoParameterType.MinBloodInBody]), 0, 1);
                if (bloodRatioInBody > 0)
                {
                    // The source rectangle spans 543x815 texels of the full-body sprite and maps
                    // onto a 163x244 area.
                    const int height = 815;
                    int heightBlood = (int)(height * bloodRatioInBody);
                    int heightAir = height - heightBlood;

                    // Only the bottom heightBlood rows of the full sprite are taken and drawn over
                    // the lower part of the silhouette, so blood fills from the bottom. At ratio
                    // 0.5: heightBlood 407, heightAir 408, destination Y offset 408*244/815 = 122
                    // and height 407*244/815 = 121. Integer division truncates both values.
                    var sourceRect = new Rectangle(0, heightAir, 543, heightBlood);

                    var destRect = AnchorTopLeft(163, 244, 20, 300);
                    destRect.Y += heightAir * 244 / height;
                    destRect.Height = heightBlood * 244 / height;

                    _spriteBatch.Draw(_bodyBloodSprite, destRect, sourceRect, Color.White);
                }

                if (_gameState.HadBlood)
                {
                    //mosquitoes
                    int xIcon1 = spacingX + textWidth + spacingX;
                    int xIcon2 = xIcon1 + textWidth + spacingX; // most of stuff
                    int xIcon3 = xIcon2 + textWidth + spacingX;

                    if (_gameState.HadBloodProduction && _gameState.HadNectarProduction)
                    {
                        // A panel rectangle goes first, then the sprite with its faded bottom and
                        // the count text on top.
                        DrawRect(AnchorTopLeft(textWidth, textHeight, spacingX, iconSize), CustomColors.MidnightViolet);
                        var eggsRect = AnchorTopLeft(textWidth, textHeight, spacingX, iconSize);
                        DrawCounterWithGradient(_eggsSprite, eggsRect, _gameState.GetCounter(MosquitoStage.Egg).ToNiceString(), AnchorTopLeft(0, 0, 30, countersBaseY).Location.ToVector2());

                        DrawRect(AnchorTopLeft(textWidth, textHeight, xIcon1, iconSize), CustomColors.MidnightViolet);
                        var larvaRect = AnchorTopLeft(textWidth, textHeight, xIcon1, iconSize); 
                        DrawCounterWithGradient(_larvaSprite, larvaRect, _gameState.GetCounter(MosquitoStage.Larva).ToNiceString(), AnchorTopLeft(0, 0, 150, countersBaseY).Location.ToVector2());

                        DrawRect(AnchorTopLeft(textWidth, textHeight, xIcon2, iconSize), CustomColors.MidnightViolet);
                        var pupaRect = AnchorTopLeft(textWidth, textHeight, xIcon2, iconSize);
                        DrawCounterWithGradient(_pupaSprite, pupaRect, _gameState.GetCounter(MosquitoStage.Pupa).ToNiceString(), AnchorTopLeft(0, 0, 270, countersBaseY).Location.ToVector2());
                    }

                    if (_gameState.HadBloodProduction)
                    {
                        // The female icon is lifted to y = 80-20-50 = 10 and the male icon dropped
                        // to y = 150, so they sit above and below the egg/larva/pupa row at y =
                        // 80.
                        int yIcon1 = iconSize - spacingX - textHeight / 2;
                        int yIconCount1 = yIcon1 + textHeight - textOffset - fontHeight;
                        DrawRect(AnchorTopLeft(textWidth, textHeight, xIcon3, yIcon1), CustomColors.MidnightViolet);
                        var femaleRect = AnchorTopLeft(textWidth, textHeight, xIcon3, yIcon1);
                        DrawCounterWithGradient(_femaleSprite, femaleRect, _gameState.GetCounter(MosquitoStage.Female).ToNiceString(), AnchorTopLeft(0, 0, 390, yIconCount1).Location.ToVector2());
                    }

                    if (_gameState.HadNectarProduction)
                    {
                        int yIconMale = iconSize + spacingX + textHeight / 2;
                        int yIconCountMale = yIconMale + textHeight - textOffset - fontHeight;
                        DrawRect(AnchorTopLeft(textWidth, textHeight, xIcon3, yIconMale), CustomColors.MidnightViolet);
                        var maleRect = AnchorTopLeft(textWidth, textHeight, xIcon3, yIconMale);
                        DrawCounterWithGradient(_maleSprite, maleRect, _gameState.GetCounter(MosquitoStage.Male).ToNiceString(), AnchorTopLeft(0, 0, 390, yIconCountMale).Location.ToVector2());
                    }

                    //counters
                    int xIconCounter1 = xIcon3 + textWidth + spacingX;
                    int yIcon = iconSize - spacingX - textHeight / 2;
                    int yIconCount = yIcon + textHeight - textOffset - fontHeight;
                    DrawRect(AnchorTopLeft(textWidth, textHeight, xIconCounter1, yIcon), CustomColors.MidnightViolet);
                    var bloodProductionRect = AnchorTopLeft(textWidth, textHeight, xIconCounter1, yIcon);
                    // Daily blood production is read from the parameters and shown with an "l"
                    // suffix. The requirement printed 25 units below is compared against this same
                    // value.
                    double bloodProduction = _gameState.Parameters[MosquitoParameterType.BloodProductionPerDay];
                    DrawCounterWithGradient(_animalsSprite, bloodProductionRect, bloodProduction.ToNiceString() + "l", AnchorTopLeft(0, 0, 510, yIconCount).Location.ToVector2());
                    // Required blood per day turns red when it exceeds the BloodProductionPerDay value
                    // shown above it.
                    DrawString(_gameState.RequiredBloodPerDay.ToNiceString(), AnchorTopLeft(0, 0, 510, yIconCount + 25).Location.ToVector2(), _gameState.RequiredBloodPerDay > bloodProduction ? CustomColors.Red : CustomColors.VanillaCustard);

                    int yIcon2 = iconSize + spacingX + textHeight / 2;
                    int yIconCount2 = yIcon2 + textHeight - textOffset - fontHeight;
                    DrawRect(AnchorTopLeft(textWidth, textHeight, xIconCounter1, yIcon2), CustomColors.MidnightViolet);
                    var nectarProductionRect = AnchorTopLeft(textWidth, textHeight, xIconCounter1, yIcon2);
                    double nectarProduction = _gameState.Parameters[MosquitoParameterType.NectarProductionPerDay];
                    DrawCounterWithGradient(_flowersSprite, nectarProductionRect, nectarProduction.ToNiceString() + "l", AnchorTopLeft(0, 0, 510, yIconCount2).Location.ToVector2());
                    // Same layout for nectar, red when the required nectar per day exceeds
                    // production.
                    DrawString(_gameState.RequiredNectarPerDay.ToNiceString(), AnchorTopLeft(0, 0, 510, yIconCount2 + 25).Location.ToVector2(), _gameState.RequiredNectarPerDay > nectarProduction ? CustomColors.Red : CustomColors.VanillaCustard);

                    int bloodCounterGap = 190;
                    // The blood counter sits apart from the supplies: 600+100+20+190 = 910.
                    int xBloodCounter = xIconCounter1 + textWidth + spacingX + bloodCounterGap;
                    // The blood counter's label at x = 820 keeps the same 10-unit inset from its
                    // icon that every other counter uses.
                    DrawRect(AnchorTopLeft(textWidth, textHeight, xBloodCounter, iconSize), CustomColors.MidnightViolet);
                    var bloodCounter = AnchorTopLeft(textWidth, textHeight, xBloodCounter, iconSize);
                    DrawCounterWithGradient(_bloodBagSprite, bloodCounter, _gameState.BloodStorage.ToNiceString() + "L", AnchorTopLeft(0, 0, 820, countersBaseY).Location.ToVector2());

                    // The harvest slider is drawn and updated only once blood has been had.
                    _harvestSlider?.Draw(_spriteBatch, _font, _pixel, mousePos);
                }

                // Day counter
                DrawString($"Day: {_gameState.DayCounter:0}", AnchorTopRight(120, 10, 5, 5).Location.ToVector2(), CustomColors.SunflowerGold);

                // Buttons
                if (_gameState.HadBloodProduction && _gameState.HadNectarProduction)
                    _buyEggBtn?.Draw(_spriteBatch, _font, _pixel, CustomColors.Celadon, new Color(114, 213, 143), mousePos);
                _donateBloodBtn?.Draw(_spriteBatch, _font, _pixel, CustomColors.BurntTangerine, new Color(150, 70, 70), mousePos);
                _pauseBtn?.Draw(_spriteBatch, _font, _pixel, new Color(52, 52, 83), new Color(68, 68, 110), mousePos);

                _timeSlider?.Draw(_spriteBatch, _font, _pixel, mousePos);

                // Modifier buttons
                if (_gameState.AvailableModifiers?.Count > 0 && _gameState.HadBlood)
                    foreach (ModifierButton modifierButton in _modifierButtons)
                    {
                        modifierButton.Button.Draw(_spriteBatch, _font, _pixel, CustomColors.Celadon, new Color(46, 110, 46), mousePos);
                    }
            }
            else
            {

                // Title
                DrawString("Maskito", new Vector2(30, 24), Color.CornflowerBlue, 1.2f);

                // Blood storage line
                DrawString("Blood: $" + _gameState.BloodStorage.ToNiceString() + "L", new Vector2(30, 80), Color.IndianRed, 1.1f);

                // Mosquito counters
                float x = 30f;
                float yStart = 130f;
                float rowHeight = 34f;

                // Rows step 34 units down from y = 130, so the sixth row (Blood) lands at y = 300,
                // above the status line at 355.
                DrawString($"Eggs:   {_gameState.GetCounter(MosquitoStage.Egg):0}", new Vector2(x, yStart + 0 * rowHeight), Color.White);
                DrawString($"Larva:  {_gameState.GetCounter(MosquitoStage.Larva):0}", new Vector2(x, yStart + 1 * rowHeight), Color.White);
                DrawString($"Pupa:   {_gameState.GetCounter(MosquitoStage.Pupa):0}", new Vector2(x, yStart + 2 * rowHeight), Color.White);
                DrawString($"Male:   {_gameState.GetCounter(MosquitoStage.Male):0}", new Vector2(x, yStart + 3 * rowHeight), Color.LightSkyBlue);
                DrawString($"Female: {_gameState.GetCounter(MosquitoStage.Female):0}", new Vector2(x, yStart + 4 * rowHeight), Color.Pink);

                // The "0" format shows the stored blood rounded to a whole number, unlike the
                // ToNiceString line above.
                DrawString($"Blood:  {_gameState.BloodStorage:0}", new Vector2(x, yStart + 5 * rowHeight), Color.Red);

                // Day counter
                DrawString($"Day: {_gameState.DayCounter:0}", AnchorTopRight(120, 10, 5, 5).Location.ToVector2(), Color.Yellow);

                // Pause/run status
                DrawString(_paused ? "Paused (Space to resume)" : "Running (Space to pause)", new Vector2(30, 355), Color.Silver, 0.95f);

                // Draw UI elements (left-side and right-side)
                _buyEggBtn?.Draw(_spriteBatch, _font, _pixel, new Color(36, 85, 36), new Color(46, 110, 46), mousePos); // "BUY"
                _donateBloodBtn?.Draw(_spriteBatch, _font, _pixel, new Color(120, 50, 50), new Color(150, 70, 70), mousePos); // "DONATE"

                _pauseBtn?.Draw(_spriteBatch, _font, _pixel, new Color(52, 52, 83), new Color(68, 68, 110), mousePos);
                _timeSlider?.Draw(_spriteBatch, _font, _pixel, mousePos);
            }

            // The batch is deferred, so nothing reaches the screen until End flushes it with the
            // scale matrix.
            _spriteBatch.End();

            base.Draw(gameTime);
        }

        // -----------------------
        // Scaling helpers
        // -----------------------
        private void RecalculateViewportAndScale()
        {
            // Without a device there is no back buffer to measure; LoadContent calls this again
            // once the device exists.
            if (GraphicsDevice == null) return;
            var pp = GraphicsDevice.PresentationParameters;
            int backW = pp.BackBufferWidth;
            int backH = pp.BackBufferHeight;

            float sx = (float)backW / VirtualWidth;
            float sy = (float)backH / VirtualHeight;
            // For a 1920x1080 window: sx = 1.0667 and sy = 1.2, so the scale is 1.0667. The canvas
            // becomes 1920x960, offset (0, 60), leaving bars at top and bottom.
            _scale = MathF.Min(sx, sy);

            int scaledW = (int)MathF.Round(VirtualWidth * _scale);
            int scaledH = (int)MathF.Round(VirtualHeight * _scale);

            int x = (backW - scaledW) / 2;
            int y = (backH - scaledH) / 2;
            _viewportRect = new Rectangle(x, y, scaledW, scaledH);

            // Scale first, then translate, so a virtual point p maps to p*scale + viewport offset;
            // WindowToVirtual performs the exact inverse.
            _scaleMatrix = Matrix.CreateScale(_scale, _scale, 1f) * Matrix.CreateTranslation(_viewportRect.X, _viewportRect.Y, 0);

            // Buttons are recreated on every resize. Because BuildButtons reads _paused, the pause
            // label stays correct.
            BuildButtons();
            int w = 680; int h = 48; int marginY = 24;
            if (_timeSlider != null)
                _timeSlider.Bounds = AnchorBottomCenter(w, h, marginY + 70);
        }

        // convert window coordinates to virtual coordinates for input hit checks
        private Point WindowToVirtual(Point windowPoint)
        {
            // Points in the letterbox bars return (-1,-1), which lies outside every control
            // rectangle on the canvas.
            if (!_viewportRect.Contains(windowPoint)) return new Point(-1, -1);

            float vx = (windowPoint.X - _viewportRect.X) / _scale;
            float vy = (windowPoint.Y - _viewportRect.Y) / _scale;
            // Floor keeps positions just left or above an edge from rounding into it. With the
            // 1920x1080 example, window (960, 600) maps to (900, 506).
            return new Point((int)MathF.Floor(vx), (int)MathF.Floor(vy));
        }

        // -----------------------
        // Anchored layout helpers
        // -----------------------
        private static Rectangle AnchorTopLeft(int w, int h, int marginX, int marginY) => new Rectangle(marginX, marginY, w, h);
        private static Rectangle AnchorTopRight(int w, int h, int marginX, int marginY) => new Rectangle(VirtualWidth - w - marginX, marginY, w, h);
        private static Rectangle AnchorBottomLeft(int w, int h, int marginX, int marginY) => new Rectangle(marginX, VirtualHeight - h - marginY, w, h);
        private static Rectangle AnchorBottomRight(int w, int h, int marginX, int marginY) => new Rectangle(VirtualWidth - w - marginX, VirtualHeight - h - marginY, w, h);
        private static Rectangle AnchorTopCenter(int w, int h, int marginY) => new Rectangle((VirtualWidth - w) / 2, marginY, w, h);
        private static Rectangle AnchorBottomCenter(int w, int h, int marginY) => new Rectangle((VirtualWidth - w) / 2, VirtualHeight - h - marginY, w, h);
        private static Rectangle AnchorCenter(int w, int h) => new Rectangle((VirtualWidth - w) / 2, (VirtualHeight - h) / 2, w, h);

        // -----------------------
        // Drawing helpers
        // -----------------------
        private void DrawRect(Rectangle r, Color color)
        {
            // Skips drawing before the pixel texture exists and for empty or negative rectangles.
            if (_pixel == null) return;
            if (r.Width <= 0 || r.Height <= 0) return;
            _spriteBatch.Draw(_pixel, r, color);
        }

        private void DrawString(string text, Vector2 pos, Color color, float scale = 1f)
        {
            // A black shadow at 60% opacity, offset by 2 units, is drawn first so the coloured
            // text lands on top of it.
            _spriteBatch.DrawString(_font, text, pos + new Vector2(2, 2), Color.Black * 0.6f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            _spriteBatch.DrawString(_font, text, pos, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Draws the icon's upper part unchanged and its bottom fadeHeight rows as 20 horizontal
        /// slices of falling opacity, then the counter text. For a 100-unit icon: 50 unfaded rows
        /// take the top half of the sprite, and each slice is 50/20 = 2 units, so the slices cover
        /// 40 of the 50 faded rows. Alpha falls from 1 to 1 - 0.95*0.85 = 0.1925.
        /// </summary>
        private void DrawCounterWithGradient(Texture2D sprite, Rectangle iconRect, string text, Vector2 textPosition)
        {
            int fadeHeight = 50; // Height of gradient
            var topRect = new Rectangle(iconRect.X, iconRect.Y, iconRect.Width, iconRect.Height - fadeHeight);

            // Top part: drawn without fading
            var topSourceRect = new Rectangle(0, 0, sprite.Width, (int)((float)(iconRect.Height - fadeHeight) / iconRect.Height * sprite.Height));
            if (topRect.Height > 0)
            {
                _spriteBatch.Draw(sprite, topRect, topSourceRect, Color.White);
            }
            // Bottom part: fade-out effect
            int totalBottomHeight = fadeHeight;
            int srcStart = topSourceRect.Height;
            int srcRemaining = sprite.Height - srcStart;

            int steps = 20;
            for (int i = 0; i < steps; i++)
            {
                float t = (float)i / steps;
                float alpha = 1f - t * 0.85f; // Fade alpha
                int stepHeight = totalBottomHeight / steps;

                int destY = topRect.Bottom + i * stepHeight;
                // Source rows are sampled at fractions of the remaining sprite height. Each slice
                // copies stepHeight texels from there, so rows between samples are skipped when
                // the remainder is taller than 40.
                int srcY = srcStart + (int)(t * srcRemaining);

                var dest = new Rectangle(iconRect.X, destY, iconRect.Width, stepHeight);
                var src = new Rectangle(0, srcY, sprite.Width, stepHeight);

                _spriteBatch.Draw(sprite, dest, src, Color.White * alpha);
            }

            DrawString(text, textPosition, CustomColors.VanillaCustard);
        }

        // -----------------------
        // UI creation
        // -----------------------
        private void BuildButtons()
        {
            // ---------- LEFT SIDE ----------
            var leftAnchor = AnchorBottomLeft(320, 54, 24, 24);
            var donateRect = new Rectangle(leftAnchor.Right + 20, leftAnchor.Y, 320, 54);
            var pauseRect = new Rectangle(donateRect.Right + 20, leftAnchor.Y, 320, 54);

            // A purchase happens only when storage covers EggBuyPrice; it then deducts 0.01 and
            // adds exactly one egg.
            _buyEggBtn = new Button(leftAnchor, "Buy Egg (0.01L of Blood)", () =>
            {
                if (_gameState.BloodStorage >= EggBuyPrice)
                {
                    _gameState.BloodStorage -= EggBuyPrice;
                    _gameState.Add(MosquitoStage.Egg, 1);
                }
            });
            _donateBloodBtn = new Button(donateRect, "Autologous blood", () =>
            {
                // A donation moves 0.1 from body to storage only if the body keeps at least
                // MinBloodInBody afterward.
                if (_gameState.BloodInBody >= _gameState.Parameters[MosquitoParameterType.MinBloodInBody] + 0.1)
                {
                    _gameState.BloodStorage += 0.1;
                    _gameState.BloodInBody -= 0.1;
                }
            });
            // The label is read once at construction; TogglePause keeps it current afterwards.
            _pauseBtn = new Button(pauseRect, PauseButtonText, TogglePause);
        }

        private string PauseButtonText => _paused ? "Resume" : "Pause";

        /// <summary>
        /// Shared by the Space key and the pause button. It needs _pauseBtn, which exists only
        /// after LoadContent.
        /// </summary>
        private void TogglePause()
        {
            _paused = !_paused;
            _pauseBtn.Text = PauseButtonText;
        }

        private void BuildSliders()
        {
            int spacingX = 20;
            int textWidth = 100;
            // The same column arithmetic as Draw, five icon widths plus six gaps: x = 620. The
            // slider therefore sits to the right of the production column, 100 units down.
            int xIconCounter1 = spacingX + textWidth + spacingX + textWidth + spacingX + textWidth + spacingX + textWidth + spacingX + textWidth + spacingX;
            Rectangle harvestRect = AnchorTopLeft(160, 50, xIconCounter1, 100);
            // The range is 0..1, starting from the current BloodHarvestingRatio. The label shows a
            // percentage, so 0.25 reads "25%".
            _harvestSlider = new Slider(harvestRect, 0, 1.0, _gameState.Parameters[MosquitoParameterType.BloodHarvestingRatio], 0.01, "Harvest", v => (v * 100).ToString("0") + "%");
            // Writes straight into the game parameters, so the new ratio applies from the next
            // simulated day onwards.
            _harvestSlider.OnValueChanged = v =>
            {
                _gameState.Parameters[MosquitoParameterType.BloodHarvestingRatio] = v;
            };

            // Days per second; RecalculateViewportAndScale places it at the bottom centre.
            _timeSlider = new Slider(Rectangle.Empty, 1, 10, 1, 1, "Speed", v => $"{v:0}x");
            _timeSlider.OnValueChanged = v =>
            {
                // 1x gives 1000 ms per day, 4x gives 250 ms, and 10x gives 100 ms.
                _stepInterval = 1000.0 / v;
            };
        }

        /// <summary>
        /// Chooses a unit by size: 0.25 reads "25%", 0.005 reads "5‰", and 0.0005 reads "500ppm",
        /// with at most one decimal each.
        /// </summary>
        public string ToNiceBloodHarvestRatioString(double ratio)
        {
            if (ratio >= 0.1)
                return $"{ratio * 100:0.#}%";

            if (ratio >= 0.001)
                return $"{ratio * 1000:0.#}‰";

            return $"{ratio * 1000 * 1000:0.#}ppm";
        }

        /// <summary>
        /// Pairs each generated button with its modifier and cached cost, so Update can enable
        /// buttons without looking up the instance again.
        /// </summary>
        internal class ModifierButton
        {
            public Button Button { get; set; }
            public RatioModifier Modifier { get; set; }      // reference to the modifier
            public double Cost { get; set; }           // cost value
        }
    }

    /// <summary>
    /// Double-precision helpers.
    /// </summary>
    public static class MathHelperExtensions
    {
        /// <summary>
        /// The max limit is applied before the min limit, so when min exceeds max the result is
        /// min. For example, Clamp(5, 3, 1) gives 3.
        /// </summary>
        public static double Clamp(double value, double min, double max)
        {
            value = value > max ? max : value;
            value = value < min ? min : value;
            return value;
        }

        /// <summary>
        /// Not clamped: amount 0 returns value1, 1 returns value2, and 1.5 extrapolates, e.g.
        /// Lerp(10, 20, 1.5) = 25.
        /// </summary>
        public static double Lerp(double value1, double value2, double amount)
        {
            return value1 + (value2 - value1) * amount;
        }
    }
}
