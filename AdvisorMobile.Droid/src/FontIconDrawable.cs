/*
 * Draws one font glyph as a drawable, centered in its bounds, with the typeface, color and size
 * fixed at construction and an optional diagonal offset.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;

namespace AdvisorMobile.Droid
{
    public class FontIconDrawable : Drawable
    {
        Context context;
        string icon;
        TextPaint paint;
        int alpha;
        int offset;

        public FontIconDrawable(Context context, string icon, Typeface typeface, Color color, float textSize, int offset = 0)
        {
            this.context = context;
            this.icon = icon;

            this.paint = new TextPaint();
            this.paint.SetTypeface(typeface);
            this.paint.Color = color;
            this.paint.TextSize = textSize;
            this.paint.TextAlign = Paint.Align.Center;

            this.offset = offset;
        }

        public override void SetAlpha(int alpha)
        {
            this.alpha = alpha;
            this.paint.Alpha = alpha;
        }

        public override void SetColorFilter(ColorFilter colorFilter)
        {
            this.paint.SetColorFilter(colorFilter);
        }

        public override void Draw(Canvas canvas)
        {
            Rect r = new Rect();
            // Bounds are measured from the first character of icon only.
            paint.GetTextBounds(icon, 0, 1, r);
            // This baseline centers the glyph vertically. With bounds 100 high and a glyph box
            // from top -30 to bottom 10 (height 40), y = (100 - 40) / 2 + 40 - 10 = 60, so the
            // glyph spans 30 to 70.
            float y = (this.Bounds.Height() - r.Height()) / 2f + r.Height() - r.Bottom;
            float x = this.Bounds.Width() / 2f;
            // Offset shifts the glyph right and up by the same number of pixels.
            canvas.DrawText(icon, x + this.offset, y - this.offset, this.paint);
        }

        // The glyph leaves the rest of its bounds clear, so the drawable is translucent.
        public override int Opacity => (int)Format.Translucent;
    }
}
