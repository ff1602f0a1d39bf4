/*
 * Renders a rounded black panel onto a SkiaSharp surface, holding a primary icon, a primary text
 * line, and a secondary text or icon slot on the right. Show stores the texts and decodes the
 * icons. A derived class later calls OnPaint, which lays out the rectangles from left to right and
 * draws into Surface. Every dimension is a base value at scale 1, multiplied by ScaleFactor
 * whenever it is read. After ScaleFactor changes, UpdateContainerDimensions must run so that Size,
 * the panel shape and the text sizes follow it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SkiaSharp;

namespace Zalbevan
{
    public abstract class OverlayBase : IDisposable
    {
        /// <summary>
        /// Assigned by the derived class. OnPaint draws to its canvas and Dispose releases it, so
        /// this class owns it.
        /// </summary>
        protected SKSurface Surface { get; set; }
        protected float Opacity { get; }

        /// <summary>
        /// Scaled panel size written by UpdateContainerDimensions; its width bounds the primary
        /// text area.
        /// </summary>
        protected SKSize Size { get; set; }
        protected float ScaleFactor { get; set; }

        /// <summary>
        /// Decoded from the constructor's stream; the typeface text returns to when no fallback
        /// font is needed.
        /// </summary>
        private readonly SKTypeface _font;
        /// <summary>
        /// Encoded images that Show picks by index; they are decoded again on every Show.
        /// </summary>
        private readonly List<Byte[]> _secondaryIcons;
        private readonly SKPaint _containerPaint;
        private readonly SKPaint _iconPaint;
        private readonly SKPaint _primaryTextPaint;

        private readonly SKPaint _secondaryTextPaint;
        private SKRoundRect _containerRectangle;
        private SKRect _primaryIconContainerRectangle;
        private SKRect _primaryIconRectangle;
        private SKRect _primaryTextRectangle;
        private SKRect _secondaryTextRectangle;
        private SKRect _secondaryIconRectangle;
        /// <summary>
        /// Base pixel sizes at scale 1. They are read only through the scaled properties below.
        /// </summary>
        private readonly int _containerWidth;
        private readonly int _containerHeight;
        private readonly float _roundRectRadius;
        private readonly int _primaryIconContainerRectWidth;
        private readonly int _primaryIconRectWidth;
        private readonly int _secondaryTextRectWidth;
        private readonly int _secondaryIconRectWidth;
        private readonly int _containerPadding;
        private readonly int _primarySeparatorWidth;

        private readonly int _secondarySeparatorWidth;
        private readonly float _primaryTextSize;

        private readonly float _secondaryTextSize;

        private string _primaryText;
        private string _secondaryText;

        private SKBitmap _primaryIcon;
        private SKBitmap _secondaryIcon;

        /// <summary>
        /// At ScaleFactor 1.5 the panel is 540 by 147; Scale(int) truncates, so a padding of 9
        /// becomes 13 rather than 13.5.
        /// </summary>
        private int ContainerWidth => this.Scale(this._containerWidth);

        private int ContainerHeight => this.Scale(this._containerHeight);

        private float RoundRectRadius => this.Scale(this._roundRectRadius);

        private int PrimaryIconContainerRectWidth => this.Scale(this._primaryIconContainerRectWidth);

        private int PrimaryIconRectWidth => this.Scale(this._primaryIconRectWidth);

        private int SecondaryTextRectWidth => this.Scale(this._secondaryTextRectWidth);

        private int SecondaryIconRectWidth => this.Scale(this._secondaryIconRectWidth);

        private int ContainerPadding => this.Scale(this._containerPadding);

        private int PrimarySeparatorWidth => this.Scale(this._primarySeparatorWidth);

        private int SecondarySeparatorWidth => this.Scale(this._secondarySeparatorWidth);

        private float PrimaryTextSize => this.Scale(this._primaryTextSize);

        private float SecondaryTextSize => this.Scale(this._secondaryTextSize);

        protected OverlayBase(List<Byte[]> secondaryIcons, Stream fontStream, float scaleFactor)
        {
            this.Opacity = 0.6f;
            this._secondaryIcons = secondaryIcons;

            this._font = SKTypeface.FromStream(fontStream);

            this._containerWidth = 360;
            this._containerHeight = 98;
            this._containerPadding = 9;
            this._roundRectRadius = 9;

            this._primarySeparatorWidth = 9;
            this._secondarySeparatorWidth = 14;
            this._primaryIconContainerRectWidth = 80;

            this._secondaryTextRectWidth = 80;
            this._secondaryIconRectWidth = 80;

            this._primaryTextSize = 16;
            this._secondaryTextSize = 19;

            // Opaque black fill for the panel.
            this._containerPaint = new SKPaint() { Color = new SKColor(0, 0, 0), IsAntialias = true, Style = SKPaintStyle.Fill };

            // Text paints are built while ScaleFactor is still 0, so their TextSize starts at 0
            // until UpdateContainerDimensions runs below.
            this._primaryTextPaint = new SKPaint()
            {
                Color = new SKColor(232, 232, 232),
                IsAntialias = true,
                TextSize = this.PrimaryTextSize,
                Typeface = this._font,
                TextAlign = SKTextAlign.Center,
            };

            this._secondaryTextPaint = new SKPaint()
            {
                Color = new SKColor(255, 255, 255),
                IsAntialias = true,
                TextSize = this.SecondaryTextSize,
                Typeface = this._font,
                TextAlign = SKTextAlign.Center
            };

            this._iconPaint = new SKPaint() { IsAntialias = true, FilterQuality = SKFilterQuality.High };

            // Must come before UpdateContainerDimensions, which reads it through every scaled
            // property.
            this.ScaleFactor = scaleFactor;
            this.UpdateContainerDimensions();
        }

        public abstract void Hide();

        /// <summary>
        /// Only replaces state; nothing is drawn until OnPaint. A null primaryIcon clears it, and
        /// an index outside the list, including the default -1, leaves no secondary icon.
        /// </summary>
        public virtual void Show(string primaryText, Byte[] primaryIcon = null, string secondaryText = null, int secondaryIconIndex = -1)
        {
            this._primaryText = primaryText;
            this._secondaryText = secondaryText;

            // The bitmaps of the previous Show are released first.
            this._primaryIcon?.Dispose();
            this._secondaryIcon?.Dispose();

            this._primaryIcon = primaryIcon != null ? this.ConvertToSKBitmap(primaryIcon) : null;

            // At scale 1 a 100 by 60 icon reaches 80, so it is replaced by an 80 by 80 square; a
            // 64 by 64 icon is kept at its own size.
            if (this._primaryIcon != null && (Scale(this._primaryIcon.Width) >= this.PrimaryIconContainerRectWidth || Scale(this._primaryIcon.Height) >= this.PrimaryIconContainerRectWidth))
            {
                // The using disposes the full-size bitmap once Resize has produced the new one.
                using (var decodedIcon = this._primaryIcon)
                {
                    this._primaryIcon = decodedIcon.Resize(new SKImageInfo(this.PrimaryIconContainerRectWidth, this.PrimaryIconContainerRectWidth), SKFilterQuality.High);
                }
            }

            // The decoded bitmap is temporary; only its resized copy, a square of
            // SecondaryIconRectWidth, is kept.
            using (var decodedIcon = this._secondaryIcons.Count > 0
                                     && secondaryIconIndex >= 0
                                     && secondaryIconIndex < this._secondaryIcons.Count
                ? this.ConvertToSKBitmap(this._secondaryIcons[secondaryIconIndex])
                : null)
            {
                this._secondaryIcon = decodedIcon?.Resize(new SKImageInfo(this.SecondaryIconRectWidth, this.SecondaryIconRectWidth), SKFilterQuality.High);
            }
        }

        /// <summary>
        /// The three Set calls must run in this order, because each rectangle starts at the right
        /// edge of the one before it.
        /// </summary>
        protected void OnPaint()
        {
            this.SetPrimaryIconRectangle();
            this.SetPrimaryTextRectangle();
            this.SetSecondaryTextRectangle();

            using (var canvas = this.Surface.Canvas)
            {
                // Clearing first means the area outside the rounded corners stays transparent
                // rather than keeping the last frame.
                canvas.Clear();
                canvas.DrawRoundRect(this._containerRectangle, this._containerPaint);

                this.DrawPrimaryIcon(canvas);
                this.DrawPrimaryText(canvas);
                this.DrawSecondaryText(canvas);
            }
        }

        /// <summary>
        /// With no icon the container collapses to zero size at the padding corner, so the primary
        /// text moves left to padding plus separator.
        /// </summary>
        private void SetPrimaryIconRectangle()
        {
            if (this._primaryIcon == null)
            {
                this._primaryIconContainerRectangle = SKRect.Create(this.ContainerPadding, this.ContainerPadding, 0, 0);
                this._primaryIconRectangle = SKRect.Create(this._primaryIconContainerRectangle.Left, this._primaryIconContainerRectangle.Top, 0, 0);
            }
            else
            {
                this._primaryIconContainerRectangle = SKRect.Create(this.ContainerPadding, this.ContainerPadding, this.PrimaryIconContainerRectWidth, this.PrimaryIconContainerRectWidth);

                // Centres the icon in its container; at scale 1 a 64 pixel icon sits at 9 + (80 -
                // 64) / 2 = 17.
                this._primaryIconRectangle = SKRect.Create(
                    this._primaryIconContainerRectangle.Left + (this._primaryIconContainerRectangle.Width - Scale(this._primaryIcon.Width)) / 2,
                    this._primaryIconContainerRectangle.Top + (this._primaryIconContainerRectangle.Height - Scale(this._primaryIcon.Height)) / 2,
                    Scale(this._primaryIcon.Width),
                    Scale(this._primaryIcon.Height));
            }
        }

        private void SetPrimaryTextRectangle()
        {

            // Height equals the icon container width, so the text is centred against the icon row.
            this._primaryTextRectangle = SKRect.Create(this._primaryIconContainerRectangle.Right + this.PrimarySeparatorWidth, this.ContainerPadding, this.CalculatePrimaryTextRectWidth(), this.PrimaryIconContainerRectWidth);
        }

        private void SetSecondaryTextRectangle()
        {
            // Square slot after the primary text and the wider separator.
            this._secondaryTextRectangle = SKRect.Create(this._primaryTextRectangle.Right + this.SecondarySeparatorWidth, this.ContainerPadding, this.SecondaryTextRectWidth, this.SecondaryTextRectWidth);

            if (this._secondaryIcon != null)
            {
                // Both base widths are 80, so the offsets are (80 - 80) / 2 = 0 and the icon fills
                // the same square as the secondary text.
                this._secondaryIconRectangle = SKRect.Create(
                    this._secondaryTextRectangle.Left + (this._secondaryTextRectangle.Width - this._secondaryIcon.Width) / 2 / ScaleFactor,
                    this._secondaryTextRectangle.Top + (this._secondaryTextRectangle.Height - this._secondaryIcon.Height) / 2 / ScaleFactor,
                    this.SecondaryIconRectWidth,
                    this.SecondaryIconRectWidth);
            }
        }

        private void DrawPrimaryIcon(SKCanvas canvas)
        {
            if (this._primaryIcon != null)
            {
                canvas.DrawBitmap(this._primaryIcon, this._primaryIconRectangle.Left, this._primaryIconRectangle.Top, this._iconPaint);
            }
        }

        /// <summary>
        /// The text is shortened before the typeface is chosen, so the fallback check only sees
        /// characters that will be drawn.
        /// </summary>
        private void DrawPrimaryText(SKCanvas canvas)
        {
            var text = BreakText(this._primaryTextRectangle, this._primaryTextPaint, this._primaryText);
            this.UpdatePaintTypeface(this._primaryTextPaint, text);

            canvas.DrawText(
                text,
                this._primaryTextPaint.TextAlign == SKTextAlign.Center ? this._primaryTextRectangle.MidX : this._primaryTextRectangle.Left,
                this._primaryTextRectangle.MidY - this._primaryTextPaint.FontMetrics.Ascent / 2,
                this._primaryTextPaint);
        }

        private void DrawSecondaryText(SKCanvas canvas)
        {
            if (this._secondaryText != null)
            {
                var text = BreakText(this._secondaryTextRectangle, this._secondaryTextPaint, this._secondaryText);
                this.UpdatePaintTypeface(this._secondaryTextPaint, text);

                canvas.DrawText(
                    text,
                    this._secondaryTextPaint.TextAlign == SKTextAlign.Center ? this._secondaryTextRectangle.MidX : this._primaryTextRectangle.Left,
                    this._secondaryTextRectangle.MidY - this._secondaryTextPaint.FontMetrics.Ascent / 2,
                    this._secondaryTextPaint);
            }

            // Drawn after the secondary text, so the icon covers any text in the same square.
            if (this._secondaryIcon != null)
            {
                // The destination-rectangle overload scales the bitmap into the slot.
                canvas.DrawBitmap(this._secondaryIcon, this._secondaryIconRectangle, this._iconPaint);
            }
        }

        /// <summary>
        /// Runs before every text draw because it changes the shared paint; without the reset at
        /// the end, a fallback font would stick to later plain text.
        /// </summary>
        private void UpdatePaintTypeface(SKPaint paint, string text)
        {
            var i = 0;
            while (i < text.Length)
            {
                // Both halves of a surrogate pair are skipped, so characters outside the basic
                // plane never choose a fallback.
                if (Char.IsSurrogatePair(text, i))
                {
                    i += 2;
                    continue;
                }

                var c = text[i];
                i++;

                // Characters up to 255 are taken to be covered by the loaded font.
                if (c <= 255)
                {
                    continue;
                }

                // Get a typeface for containing this character.
                var typeface = SKFontManager.Default.MatchCharacter(c);
                if (typeface != null)
                {
                    // The first character that matches any typeface decides the font for the whole
                    // string.
                    paint.Typeface = typeface;
                    return;
                }
            }

            paint.Typeface = this._font;
        }

        /// <summary>
        /// At scale 1 with both icons and secondary content the width is 360 - 18 - 80 - 9 - 14 -
        /// 80 = 159.
        /// </summary>
        private int CalculatePrimaryTextRectWidth()
        {
            var size = this.Size;
            var rectWidth = (int)size.Width - 2 * this.ContainerPadding - this.PrimaryIconContainerRectWidth - this.PrimarySeparatorWidth - this.SecondarySeparatorWidth - this.SecondaryTextRectWidth;

            if (this._primaryIcon == null)
            {
                // Without a primary icon the freed 80 goes to the text, which gives 239.
                rectWidth += this.PrimaryIconContainerRectWidth;
            }

            // The secondary slot and its separator are reclaimed only when there is neither a
            // secondary icon nor secondary text; with no primary icon either, the width is 239 +
            // 80 - 14 = 305.
            if (this._secondaryIcon == null && this._secondaryText == null)
            {
                rectWidth += this.SecondaryTextRectWidth;
                rectWidth -= this.SecondarySeparatorWidth;
            }

            return rectWidth;
        }

        /// <summary>
        /// Fixed parts total 201 at scale 1, plus room for 12 of the widest glyph in the primary
        /// font.
        /// </summary>
        protected int CalculateMaxOverlayWidth()
        {
            return this.ContainerPadding + this.PrimaryIconContainerRectWidth + this.PrimarySeparatorWidth + (int)(this._primaryTextPaint.FontMetrics.MaxCharacterWidth * 12) + this.SecondarySeparatorWidth + this.SecondaryTextRectWidth + this.ContainerPadding;
        }

        /// <summary>
        /// A rectangle of zero or negative width leaves the text unchanged.
        /// </summary>
        private static string BreakText(SKRect rect, SKPaint paint, string text)
        {
            var length = (int)paint.MeasureText(text);
            if (rect.Width > 0 && length > rect.Width)
            {
                // Counts the characters that fit; if 20 fit, the first 17 are kept and the
                // ellipsis fills the last three places.
                var chars = paint.BreakText(text, rect.Width);
                var truncatedText = text.Substring(0, (int)chars - 3);
                return truncatedText + "...";
            }

            return text;
        }

        /// <summary>
        /// Reads the width and height with BitmapImage, then decodes with SKBitmap.Decode at that
        /// size in the platform colour type with premultiplied alpha.
        /// </summary>
        private SKBitmap ConvertToSKBitmap(Byte[] imageBytes)
        {
            using (var image = BitmapImage.FromArray(imageBytes))
            {
                var imageInfo = image.GetImageInfo();
                return SKBitmap.Decode(imageBytes, new SKImageInfo(imageInfo.Width, imageInfo.Height, SKImageInfo.PlatformColorType, SKAlphaType.Premul));
            }
        }

        private int Scale(int value)
        {
            return (int)(value * this.ScaleFactor);
        }

        private float Scale(float value)
        {
            return value * this.ScaleFactor;
        }

        /// <summary>
        /// Recomputes everything derived from ScaleFactor, including the text paints, whose size is
        /// fixed at construction.
        /// </summary>
        protected void UpdateContainerDimensions()
        {
            this.Size = new SKSize(this.ContainerWidth, this.ContainerHeight);
            this._containerRectangle = new SKRoundRect(SKRect.Create(this.Size.Width, this.Size.Height), this.RoundRectRadius);

            this._primaryTextPaint.TextSize = this.PrimaryTextSize;
            this._secondaryTextPaint.TextSize = this.SecondaryTextSize;
        }

        #region IDispose

        /// <summary>
        /// Prevents a second release when Dispose runs more than once.
        /// </summary>
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                // Only the explicit Dispose call releases the Skia objects; the finalizer path
                // just marks the object as disposed.
                if (disposing)
                {
                    this.Surface?.Dispose();

                    this._font?.Dispose();
                    this._containerPaint?.Dispose();
                    this._iconPaint?.Dispose();
                    this._primaryTextPaint?.Dispose();
                    this._secondaryTextPaint?.Dispose();
                    this._containerRectangle?.Dispose();
                    // The icon bitmaps from the last Show are owned here, because each Show
                    // disposes the previous ones.
                    this._primaryIcon?.Dispose();
                    this._secondaryIcon?.Dispose();
                }

                this.disposedValue = true;
            }
        }

        ~OverlayBase()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);

            // No finalizer run is needed once everything has been released.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
