/*
 * Holds the shared drawing for the two four-slot wheel tools. Each slot's icon is placed around
 * the center, and a 90-degree arc segment on the rim marks each non-command slot, highlighted when
 * it is the current adjustment. The isVertical flag switches between the icon-at-each-side layout
 * and the icon-in-each-corner layout.
 */
using System;

namespace Zalbevan.Devices.Zalbevan2Devices
{
    public abstract class WheelToolGeneric2x2Common : WheelToolGeneric
    {
        public WheelToolGeneric2x2Common(String templateDisplayName) : base(templateDisplayName, "Buttons 2x2", 4)
        { }

        
        protected BitmapImage CreateImage(Boolean isVertical)
        {
            using (var bitmapBuilder = this.CreateBitmapBuilder())
            {
                bitmapBuilder.TranslateToCenter();
                bitmapBuilder.Clear(BitmapColor.Black);

                // The offset of -40 on both axes, undone right after the image is drawn, places
                // the icon around the given point. Empty slots draw nothing, and commands get an
                // icon but no arc.
                void DrawAction(WheelToolGenericAction action, Int32 x, Int32 y, Int32 startAngle)
                {
                    var imageSize = PluginImageSize.Width90;
                    if (!action.IsNone)
                    {
                        bitmapBuilder.Translate(-40f, -40f);
                        using (var bitmap = this.GetActionImage(action.ActionString, imageSize))
                        {
                            bitmapBuilder.DrawImage(bitmap, x, y, BitmapRotation.None);
                        }
                        bitmapBuilder.Translate(40f, 40f);
                        if (!action.IsCommand)
                        {
                            // The arc has radius 115 around the center and sweeps 90 degrees from
                            // startAngle.
                            bitmapBuilder.DrawArc(0, 0, 115, startAngle, 90f, this.GetArcColor(action), this.ArcWidth);
                        }
                    }
                }

                // Vertical places the icons top, right, bottom and left at distance 67. The other
                // layout puts them in the corners at 45 on each axis, each with a matching arc
                // quarter.
                if (isVertical)
                {
                    var d = 67;
                    DrawAction(this.Actions[0], 0, -d, 225);
                    DrawAction(this.Actions[1], d, 0, 315);
                    DrawAction(this.Actions[2], 0, d, 45);
                    DrawAction(this.Actions[3], -d, 0, 135);
                }
                else
                {
                    var d = 45;
                    DrawAction(this.Actions[0], -d, -d, 180);
                    DrawAction(this.Actions[1], d, -d, 270);
                    DrawAction(this.Actions[2], d, d, 0);
                    DrawAction(this.Actions[3], -d, d, 90);
                }

                return bitmapBuilder.ToImage();
            }
        }
    }
}
