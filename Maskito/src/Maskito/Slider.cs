/*
 * A horizontal slider widget that keeps a numeric value inside a range, optionally snapped to
 * steps, and handles mouse and keyboard input before drawing itself with a one-pixel texture.
 * Every change, whether from the constructor, the range and step setters or input in Update, goes
 * through SetValue, which clamps, quantizes and raises OnValueChanged. Update should run each
 * frame with the mapped mouse point; Draw reads the same track geometry, so the thumb it paints
 * matches the one Update hit-tests.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Maskito
{
    internal class Slider
    {
        /// <summary>
        /// Screen rectangle used for hit-testing, track layout and the background fill; it can be
        /// reassigned at any time because geometry is recomputed from it on every call.
        /// </summary>
        public Rectangle Bounds;

        public double Min { get; private set; }
        public double Max { get; private set; }
        public double Step { get; private set; }  // 0 = continuous
        public double Value { get; private set; }
        public bool Enabled { get; set; } = true;

        public bool ShowValueInLabel = true;
        public string Label;                      // e.g., "Music Volume"
        public Func<double, string> ValueFormatter; // e.g., v => $"{(int)(v*100)}%"

        // Visuals
        public int TrackThickness = 6;
        public int ThumbWidth = 14;
        public int ThumbHeight = 26;
        public int TrackPaddingX = 10;
        public Color TrackColor = new Color(70, 70, 85);
        public Color TrackFillColor = new Color(95, 95, 120);
        public Color ThumbColor = new Color(200, 200, 220);
        public Color ThumbHoverColor = new Color(230, 230, 250);
        public Color TextColor = Color.Silver;

        // State
        private bool isDragging;
        private int dragStartMouseX;
        private double dragStartValue;

        public Slider(Rectangle bounds, double min, double max, double initial, double step = 0.0, string label = "", Func<double, string> valueFormatter = null, bool showValueInLabel = true)
        {
            Bounds = bounds;
            Min = min;
            // A max below min is raised to min, giving an empty range where the value can only be
            // Min.
            Max = Math.Max(min, max);
            // A negative step becomes 0, which means continuous values.
            Step = Math.Max(0, step);
            Label = label;
            ValueFormatter = valueFormatter;
            ShowValueInLabel = showValueInLabel;
            // No event is raised here, so a value set during construction never notifies anyone.
            SetValue(initial, raiseEvent: false);
        }

        /// <summary>
        /// Raised only by SetValue, after the stored value actually changes and raiseEvent is true;
        /// keyboard nudges and drags both go through it.
        /// </summary>
        public Action<double> OnValueChanged;

        public void SetRange(double min, double max, bool keepValue = true)
        {
            Min = min; Max = Math.Max(min, max);
            // The current value is re-clamped and re-snapped to the new range, and a change this
            // causes does raise the event.
            if (keepValue) SetValue(Value); // clamp to new range
        }

        public void SetStep(double step)
        {
            Step = Math.Max(0, step);
            // The current value is re-snapped to the new step, which can move it and raise the
            // event.
            SetValue(Value);
        }

        public void SetValue(double v, bool raiseEvent = true)
        {
            // The value is passed through MathHelperExtensions.Clamp with Min and Max before any
            // snapping.
            v = MathHelperExtensions.Clamp(v, Min, Max);
            if (Step > 0)
            {
                // quantize to nearest step
                double range = Max - Min;
                double t = (v - Min) / Math.Max(1e-6f, range);
                double stepsCount = range / Step;
                // Snapping is measured from Min, not from zero: Min 0.1, Max 1, Step 0.25 gives
                // 3.6 steps, so 0.62 lands on 0.1 + 2/3.6 * 0.9 = 0.6. Max stays reachable even
                // when the range is not a whole number of steps, and a step past Max is cut back
                // to Max.
                double qt = stepsCount <= 1e-6f ? 0 : Math.Round(t * stepsCount) / stepsCount;
                v = Math.Min(Min + qt * range, Max);
            }
            // Differences of 1e-6 or less are treated as no change, so the value is kept as it was
            // and no event fires.
            if (Math.Abs(v - Value) > 1e-6f)
            {
                Value = v;
                if (raiseEvent) OnValueChanged?.Invoke(Value);
            }
        }

        // ---------- Geometry helpers ----------
        private int ValueToThumbCenterX()
        {
            // track area inside the bounds
            var (x0, x1, y) = TrackGeometry();
            // An empty range pins the thumb to the left end of the track.
            if (Max <= Min) return x0;
            // For example, Bounds at X 100 with width 200 and padding 10 gives a track from 110 to
            // 290, and a value halfway through the range puts the thumb centre at 200.
            double t = (Value - Min) / (Max - Min);
            return (int)Math.Round(MathHelperExtensions.Lerp(x0, x1, t));
        }

        private double MouseXToValue(int virtualMouseX)
        {
            var (x0, x1, _) = TrackGeometry();
            // A track with no width or an empty range maps every mouse position to Min.
            if (x1 <= x0 || Max <= Min) return Min;
            double t = (virtualMouseX - x0) / (double)(x1 - x0);
            // Positions left or right of the track map to the range ends; the result is not
            // snapped here, because SetValue does that.
            t = MathHelperExtensions.Clamp(t, 0, 1);
            return Min + t * (Max - Min);
        }

        private (int x0, int x1, int y) TrackGeometry()
        {
            int x0 = Bounds.X + TrackPaddingX;
            int x1 = Bounds.Right - TrackPaddingX;
            // The track runs along the vertical middle of Bounds.
            int y  = Bounds.Y + (Bounds.Height / 2);
            return (x0, x1, y);
        }

        private Rectangle ThumbRectFromCenterX(int cx)
        {
            int x = cx - ThumbWidth / 2;
            // The thumb is centred vertically on Bounds, so a thumb taller than Bounds extends
            // above and below it; with height 20 it starts 3 pixels above Bounds.Y.
            int y = Bounds.Y + (Bounds.Height - ThumbHeight) / 2;
            return new Rectangle(x, y, ThumbWidth, ThumbHeight);
        }

        // ---------- Input ----------
        /// <summary>
        /// Update with VIRTUAL mouse point (after your screen mapping). Pass virtualMouse.X = -1 when outside.
        /// </summary>
        public void Update(Point virtualMouse, MouseState current, MouseState previous)
        {
            if (!Enabled)
            {
                // Disabling the slider mid-drag ends the drag, so re-enabling it does not resume
                // following the mouse.
                isDragging = false;
                return;
            }

            // An X of -1 is the caller's signal that the pointer is off-screen, and it blocks
            // hover and press.
            bool inside = virtualMouse.X >= 0 && Bounds.Contains(virtualMouse);

            // Keyboard nudges: arrow keys while hovered
            if (inside)
            {
                // Keys are polled as held, not as newly pressed, so holding an arrow moves the
                // value once per Update call; without a step, each move is 1% of the range.
                if (Keyboard.GetState().IsKeyDown(Keys.Left))
                    SetValue(Value - (Step > 0 ? Step : (Max - Min) * 0.01f));
                if (Keyboard.GetState().IsKeyDown(Keys.Right))
                    SetValue(Value + (Step > 0 ? Step : (Max - Min) * 0.01f));
            }

            // Compute thumb rect for hover/press
            int cx = ValueToThumbCenterX();
            var thumb = ThumbRectFromCenterX(cx);
            // The thumb can reach beyond Bounds vertically, so a press on its overhang still
            // counts even though inside is false.
            bool thumbHover = virtualMouse.X >= 0 && thumb.Contains(virtualMouse);

            // Only the frame on which the button goes from released to pressed starts a drag, so
            // holding the button while moving onto the slider does nothing.
            bool pressed = current.LeftButton == ButtonState.Pressed && previous.LeftButton == ButtonState.Released;
            if (!isDragging && pressed && (thumbHover || inside))
            {
                isDragging = true;
                dragStartMouseX = virtualMouse.X;
                dragStartValue = Value;
                // If user pressed on the track (not thumb), jump to that value.
                if (!thumbHover && inside)
                {
                    SetValue(MouseXToValue(virtualMouse.X));
                    dragStartMouseX = virtualMouse.X;
                    dragStartValue = Value;
                }
            }

            if (isDragging)
            {
                // While dragging, the value follows the absolute mouse X each frame, and this
                // still happens on the release frame before the drag ends.
                SetValue(MouseXToValue(virtualMouse.X));
                if (current.LeftButton == ButtonState.Released)
                    isDragging = false;
            }
        }

        // ---------- Draw ----------
        public void Draw(SpriteBatch sb, SpriteFont font, Texture2D pixel, Point virtualMouse)
        {
            var (x0, x1, y) = TrackGeometry();
            // Track
            var trackRect = new Rectangle(x0, y - (TrackThickness / 2), x1 - x0, TrackThickness);
            int thumbCx = ValueToThumbCenterX();
            // The filled part runs from the track's left edge to the thumb centre and is skipped
            // when its width is zero.
            var fillRect  = new Rectangle(trackRect.X, trackRect.Y, Math.Max(0, thumbCx - trackRect.X), trackRect.Height);

            // Thumb
            var thumbRect = ThumbRectFromCenterX(thumbCx);

            // Draw track
            DrawRect(sb, pixel, Bounds, CustomColors.MidnightViolet); // track bg; subtle separation
            DrawRect(sb, pixel, trackRect, TrackColor);
            DrawRect(sb, pixel, fillRect, TrackFillColor);

            // Thumb
            DrawRect(sb, pixel, thumbRect, ThumbColor);
            DrawBorder(sb, pixel, thumbRect, Color.Black * 0.5f, 2);

            // Label + value text (left-aligned above the slider)
            if (font != null)
            {
                // With an empty Label and ShowValueInLabel set, the text still begins with ": ".
                if (!string.IsNullOrEmpty(Label) || ShowValueInLabel)
                {
                    string valueStr = string.Empty;
                    if (ShowValueInLabel)
                    {
                        if (ValueFormatter != null)
                            valueStr = Label + ": " + ValueFormatter(Value);
                        else
                            valueStr = $"{Label}: {Value:0.###}";
                    }
                    else
                    {
                        valueStr = Label;
                    }

                    Vector2 size = font.MeasureString(valueStr);
                    // Text sits above Bounds by its height, at least 18, plus 6; a 14-pixel-tall
                    // string is placed 24 pixels above.
                    var textPos = new Vector2(Bounds.X, Bounds.Y - Math.Max(18, (int)size.Y) - 6);
                    DrawString(sb, font, valueStr, textPos, TextColor);
                }
            }
        }

        // ---------- Local drawing helpers ----------
        private static void DrawRect(SpriteBatch sb, Texture2D pixel, Rectangle r, Color color)
        {
            // A null pixel texture or an empty rectangle draws nothing.
            if (pixel == null || r.Width <= 0 || r.Height <= 0) return;
            sb.Draw(pixel, r, color);
        }

        private static void DrawBorder(SpriteBatch sb, Texture2D pixel, Rectangle r, Color color, int thickness)
        {
            if (thickness <= 0) return;
            // The four strips overlap at the corners and lie inside r, so the border does not
            // enlarge the thumb.
            sb.Draw(pixel, new Rectangle(r.X, r.Y, r.Width, thickness), color);
            sb.Draw(pixel, new Rectangle(r.X, r.Bottom - thickness, r.Width, thickness), color);
            sb.Draw(pixel, new Rectangle(r.X, r.Y, thickness, r.Height), color);
            sb.Draw(pixel, new Rectangle(r.Right - thickness, r.Y, thickness, r.Height), color);
        }

        private static void DrawString(SpriteBatch sb, SpriteFont font, string text, Vector2 pos, Color color, float scale = 1f)
        {
            // Subtle drop shadow for readability
            sb.DrawString(font, text, pos + new Vector2(1, 1), Color.Black * 0.6f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            // The shadow is drawn first, one pixel down and right, so the text drawn here covers
            // it.
            sb.DrawString(font, text, pos,                      color,              0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }
    }
}
