/*
 * Implements a clickable rectangular button for a SpriteBatch UI. Each frame the caller passes a
 * mouse point in virtual coordinates to Update, which runs the stored callback on a fresh left
 * press inside Bounds. The same point goes to Draw, which paints a fill, a two-pixel frame that
 * highlights on hover, and centered title text. A set description is word-wrapped at 80% scale
 * under the title and aligned with it as one block. Enabled gates clicking and the hover
 * highlight, and turns text olive when false.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Maskito
{
    public class Button
    {
        /// <summary>
        /// Serves as both the click hit area and the drawn area, so it must share the coordinate
        /// space of the mouse point given to Update and Draw.
        /// </summary>
        public Rectangle Bounds;
        public string Text;
        public string Description;
        public VerticalAlignment VerticalAlignment = VerticalAlignment.Center;
        /// <summary>
        /// May be null, in which case a click does nothing.
        /// </summary>
        private readonly Action onClick;
        public bool Enabled = true;

        public Button(Rectangle bounds, string text, Action onClick, string description = null, VerticalAlignment verticalAlignment = VerticalAlignment.Center, bool enabled = true)
        {
            Bounds = bounds;
            Text = text;
            this.Description = description;
            this.VerticalAlignment = verticalAlignment;
            this.onClick = onClick;
            this.Enabled = enabled;
        }

        /// <summary>
        /// Needs the previous frame's state to detect the press edge, so passing the same state
        /// twice never clicks.
        /// </summary>
        public void Update(Point virtualMouse, MouseState current, MouseState previous)
        {            
            // Fires only on the frame the left button goes from released to pressed, so holding it
            // triggers one click; a disabled button does not click.
            if (Enabled && (virtualMouse.X >= 0 && Bounds.Contains(virtualMouse))
                && current.LeftButton == ButtonState.Pressed
                && previous.LeftButton == ButtonState.Released)
            {
                // A negative virtual X never clicks, even if Bounds extends left of zero.
                onClick?.Invoke();
            }
        }

        public void Draw(SpriteBatch sb, SpriteFont font, Texture2D pixel, Color baseColor, Color hoverColor, Point virtualMouse)
        {
            sb.Draw(pixel, Bounds, baseColor);

            // Selectable button frame
            int t = 2;
            // The highlight applies only when enabled, and each strip below dims the chosen color
            // by a further 0.6.
            Color f = (Bounds.Contains(virtualMouse) && Enabled) ? hoverColor : Color.Black * 0.6f;
            // Four t-pixel strips along the top, bottom, left and right edges draw the frame
            // inside Bounds, over the fill.
            sb.Draw(pixel, new Rectangle(Bounds.X, Bounds.Y, Bounds.Width, t), f * 0.6f);
            sb.Draw(pixel, new Rectangle(Bounds.X, Bounds.Bottom - t, Bounds.Width, t), f * 0.6f);
            sb.Draw(pixel, new Rectangle(Bounds.X, Bounds.Y, t, Bounds.Height), f * 0.6f);
            sb.Draw(pixel, new Rectangle(Bounds.Right - t, Bounds.Y, t, Bounds.Height), f * 0.6f);
            
            Color textColor = Enabled ? CustomColors.SunflowerGold : Color.Olive;
            
            // With no description, only the centered title is drawn: Bounds.X 100, Width 200 and
            // text width 80 give x = 160.
            if (string.IsNullOrEmpty(this.Description))
            {
                Vector2 size = font.MeasureString(Text);
                
                float x = Bounds.X + (Bounds.Width - size.X) / 2;
                
                float y = CalculateVerticalPosition(Bounds, size.Y, 8f);
                
                Vector2 titlePos = new Vector2(x, y);
                
                sb.DrawString(font, Text, titlePos + new Vector2(1, 1), Color.Black * 0.6f); // Shadow
                sb.DrawString(font, Text, titlePos, textColor);
                return;
            }
            
            Vector2 titleSize = font.MeasureString(Text);
            float descScale = 0.8f;
            
            int maxDescWidth = Bounds.Width - 16; // 8px padding
            // MeasureString works at scale 1, so the width is divided by the scale: 216 px bounds
            // leave 200 px, which is 250 unscaled units and renders 200 px wide at 0.8.
            string wrappedDesc = WrapText(font, Description, maxDescWidth / descScale);
            Vector2 descSize = font.MeasureString(wrappedDesc) * descScale;

            
            float spacing = 4f;
            float totalHeight = titleSize.Y + spacing + descSize.Y;
            
            float verticalPadding = 8f;
            float startY = CalculateVerticalPosition(Bounds, totalHeight, verticalPadding);
            
            // Title vypuštěný na střed boxu vodorovně
            Vector2 tPos = new Vector2(
                Bounds.X + (Bounds.Width - titleSize.X) / 2, 
                startY);
            
            sb.DrawString(font, Text, tPos + new Vector2(1, 1), Color.Black * 0.6f);
            sb.DrawString(font, Text, tPos, textColor);
            
            // Popis vypuštěný na střed boxu vodorovně
            Vector2 dPos = new Vector2(
                Bounds.X + (Bounds.Width - descSize.X) / 2, 
                tPos.Y + titleSize.Y + spacing);
            
            Color descColor = Enabled ? CustomColors.BananaCream : Color.Olive;
            
            sb.DrawString(font, wrappedDesc, dPos + new Vector2(1, 1), Color.Black * 0.4f, 0f, Vector2.Zero, descScale, SpriteEffects.None, 0f);
            sb.DrawString(font, wrappedDesc, dPos, descColor, 0f, Vector2.Zero, descScale, SpriteEffects.None, 0f);
        }
        
        /// <summary>
        /// Returns the top Y for content of the given height. Top adds padding, Bottom subtracts
        /// height and padding from the bottom edge, and Center or any other value splits the free
        /// space evenly: Y 50, height 100, content 40 gives 80.
        /// </summary>
        private float CalculateVerticalPosition(Rectangle bounds, float contentHeight, float padding)
        {
            switch (VerticalAlignment)
            {
                case VerticalAlignment.Top:
                    return bounds.Y + padding;
                case VerticalAlignment.Center:
                    return bounds.Y + (bounds.Height - contentHeight) / 2;
                case VerticalAlignment.Bottom:
                    return bounds.Bottom - contentHeight - padding;
                default:
                    return bounds.Y + (bounds.Height - contentHeight) / 2;
            }
        }
        
        /// <summary>
        /// Builds lines greedily, adding each space-separated word while the measured line fits
        /// maxWidth and otherwise starting a new line with it. The lines are joined with newlines.
        /// A word wider than maxWidth ends up alone on its own line and is never broken.
        /// </summary>
        private string WrapText(SpriteFont font, string text, float maxWidth)
        {
            string[] words = text.Split(' ');
            List<string> lines = new List<string>();
            string currentLine = "";

            foreach (string word in words)
            {
                string testLine = string.IsNullOrEmpty(currentLine) ? word : currentLine + " " + word;
                Vector2 size = font.MeasureString(testLine);

                if (size.X <= maxWidth)
                {
                    currentLine = testLine;
                }
                else
                {
                    if (!string.IsNullOrEmpty(currentLine))
                    {
                        lines.Add(currentLine);
                        currentLine = word;
                    }
                    else
                    {
                        // Slovo je širší než maximum, přidáme ho samostatně
                        lines.Add(word);
                    }
                }
            }

            if (!string.IsNullOrEmpty(currentLine))
            {
                lines.Add(currentLine);
            }

            return string.Join("\n", lines);
        }
    }
}
