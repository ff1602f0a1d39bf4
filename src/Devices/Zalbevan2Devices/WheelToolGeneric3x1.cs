/*
 * Three-button wheel tools in a row or a column. Nested Horizontal and Vertical classes map touch
 * coordinates to three bands and choose the layout. There is no click timing, so clicks go
 * straight to the base class. Each non-null action's icon is drawn in its slot. Adjustments get
 * ring arcs: each outer slot gets one 143.13-degree arc, and the middle slot gets two 36.87-degree
 * arcs on opposite sides. Together these four arcs add up to 360 degrees.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;

    public abstract class WheelToolGeneric3x1 : WheelToolGeneric
    {
        public WheelToolGeneric3x1(String templateDisplayName)
            : base(templateDisplayName, "Buttons 3x1", 3)
        {
        }

        protected BitmapImage CreateImage(Boolean isVertical)
        {
            using (var bitmapBuilder = this.CreateBitmapBuilder())
            {
                bitmapBuilder.TranslateToCenter();
                bitmapBuilder.Clear(BitmapColor.Black);

                void WriteActionText(Int32 index, Int32 x, Int32 y, Single startAngle)
                {
                    var action = this.Actions[index];

                    // Only a null action is skipped. A non-null action is still drawn even if its
                    // ActionString is null.
                    if (action == null)
                    {
                        return;
                    }

                    // Centered image
                    bitmapBuilder.Translate(-45, -45);
                    using (var actionImage = this.GetActionImage(action.ActionString, PluginImageSize.Width90))
                    {
                        bitmapBuilder.DrawImage(actionImage, x, y);
                    }
                    bitmapBuilder.Translate(45, 45);

                    if (!action.IsCommand)
                    {
                        var color = this.GetArcColor(action);
                        if (isVertical)
                        {
                            // The arcs tile the ring. Vertically, slot 0 covers 198.435 to
                            // 341.565, slot 1 covers 341.565 to 18.435 (378.435 minus 360), slot 2
                            // covers 18.435 to 161.565, and slot 1 again covers 161.565 to
                            // 198.435.
                            if (index == 1)
                            {
                                bitmapBuilder.DrawArc(0, 0, 115, 161.565f, 36.87f, color, this.ArcWidth);
                                bitmapBuilder.DrawArc(0, 0, 115, 341.565f, 36.87f, color, this.ArcWidth);
                            }
                            else
                            {
                                bitmapBuilder.DrawArc(0, 0, 115, startAngle, 143.13f, color, this.ArcWidth);
                            }
                        }
                        else
                        {
                            // Horizontal arcs use the same spans rotated by 90 degrees: 251.565
                            // and 71.565 for the middle slot, and 108.435 and 288.435 for the
                            // outer ones.
                            if (index == 1)
                            {
                                bitmapBuilder.DrawArc(0, 0, 115, 251.565f, 36.87f, color, this.ArcWidth);
                                bitmapBuilder.DrawArc(0, 0, 115, 71.565f, 36.87f, color, this.ArcWidth);
                            }
                            else
                            {
                                bitmapBuilder.DrawArc(0, 0, 115, startAngle, 143.13f, color, this.ArcWidth);
                            }
                        }
                    }
                }

                if (isVertical)
                {
                    // Icons are placed 80 pixels above the centre, at the centre, and 80 below.
                    // Slot 1 passes angle 0 because its arcs use fixed angles.
                    WriteActionText(0, 0, -80, 198.435f);
                    WriteActionText(1, 0, 0, 0);
                    WriteActionText(2, 0, 80, 18.435f);
                }
                else
                {
                    WriteActionText(0, -80, 0, 108.435f);
                    WriteActionText(1, 0, 0, 0);
                    WriteActionText(2, 80, 0, 288.435f);
                }
                return bitmapBuilder.ToImage();
            }
        }

        /// <summary>
        /// Buttons 3x1 Horizontal
        /// </summary>
        public class WheelToolGeneric3x1Horizontal : WheelToolGeneric3x1
        {
            public WheelToolGeneric3x1Horizontal()
                : base("Buttons 3x1 Horizontal")
            {
            }

            public WheelToolGeneric3x1Horizontal(String templateDisplayName)
                : base(templateDisplayName)
            {
            }

            /// <summary>
            /// x below 80 is button 0, 80 to 159 is button 1, and 160 or more is button 2.
            /// </summary>
            protected override Int32 GetButtonIndex(Int32 x, Int32 y) => x < 80 ? 0 : x < 160 ? 1 : 2;

            protected override BitmapImage CreateImage()
            {
                var b = this.CreateImage(false);
                return b;
            }

            protected override BitmapImage CreateDemoImage()
                => EmbeddedResources.ReadImage("Zalbevan.Zalbevan2Devices.WheelTools.WheelToolGeneric3x1Horizontal.png");
        }

        /// <summary>
        /// Buttons 3x1 Vertical
        /// </summary>
        public class WheelToolGeneric3x1Vertical : WheelToolGeneric3x1
        {
            public WheelToolGeneric3x1Vertical()
                : base("Buttons 3x1 Vertical")
            {
            }

            public WheelToolGeneric3x1Vertical(String templateDisplayName)
                : base(templateDisplayName)
            {
            }

            /// <summary>
            /// y below 80 is button 0, 80 to 159 is button 1, and 160 or more is button 2.
            /// </summary>
            protected override Int32 GetButtonIndex(Int32 x, Int32 y) => y < 80 ? 0 : y < 160 ? 1 : 2;

            protected override BitmapImage CreateImage()
            {
                var b = this.CreateImage(true);
                return b;
            }

            protected override BitmapImage CreateDemoImage()
                => EmbeddedResources.ReadImage("Zalbevan.Zalbevan2Devices.WheelTools.WheelToolGeneric3x1Vertical.png");
        }
    }
}
