/*
 * Two-button wheel tools, split left/right or top/bottom by the nested Horizontal and Vertical
 * classes. When both actions are adjustments, a click runs nothing: it starts a 250 ms one-shot
 * timer. If no double click arrives first, the timer toggles the tool's Adjustment between the two
 * actions and redraws. A double click inside that window stops the timer and resets the current
 * Adjustment. Otherwise both click kinds go to the base class. The image places each action's icon
 * in its half and adds a half-ring arc for adjustments.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;
    using System.Timers;

    public abstract class WheelToolGeneric2x1 : WheelToolGeneric
    {
        /// <summary>
        /// A one-shot timer (AutoReset false). Its Elapsed handler runs on a System.Timers thread
        /// pool thread, not on the caller's thread.
        /// </summary>
        private readonly Timer _timeoutTimer;
        private Boolean _bothActionsAreAdjustments = false;

        public WheelToolGeneric2x1(String templateDisplayName)
            : base(templateDisplayName, "Buttons 2x1", 2)
        {
            this._timeoutTimer = new Timer(250d);
            this._timeoutTimer.AutoReset = false;
            this._timeoutTimer.Elapsed += (s, e) =>
            {
                this._timeoutTimer.Stop();

                // Toggle Adjustment Action
                this.Adjustment = this.Adjustment.IsSameAs(this.Actions[0]) ? this.Actions[1] : this.Actions[0];
                this.Draw();
            };
        }

        protected override void UpdateActions()
        {
            base.UpdateActions();
            // Null entries count as commands, so the flag needs two non-null actions that are both
            // adjustments.
            this._bothActionsAreAdjustments = this.Actions?.Length == 2 &&
                                              !(this.Actions[0]?.IsCommand ?? true) &&
                                              !(this.Actions[1]?.IsCommand ?? true);
        }

        protected override void OnButtonClick(Int32 index)
        {
            if (this._bothActionsAreAdjustments)
            {
                // Start timer waiting for OnButtonDoubleClick() event
                this._timeoutTimer.Start();
            }
            else
            {
                base.OnButtonClick(index);
            }
        }

        protected override void OnButtonDoubleClick(Int32 index)
        {
            if (this._bothActionsAreAdjustments)
            {
                // Button double click detected
                this._timeoutTimer.Stop();
                // Resets whichever action is currently the Adjustment, so it acts on the one the
                // last timeout toggled in.
                this.ExecuteResetAction(this.Adjustment);
            }
            else
            {
                base.OnButtonDoubleClick(index);
            }
        }

        protected BitmapImage CreateImage(Boolean isVertical)
        {
            using (var bitmapBuilder = this.CreateBitmapBuilder())
            {
                bitmapBuilder.TranslateToCenter();
                bitmapBuilder.Clear(BitmapColor.Black);

                // Draws one slot: the action's icon offset by (x, y) from the centre and, for an
                // adjustment, a 180-degree arc starting at startAngle. Slots whose action or
                // ActionString is null are skipped.
                void WriteActionText(Int32 index, Int32 x, Int32 y, Single startAngle)
                {
                    var action = this.Actions[index];

                    if (action?.ActionString == null)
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
                        bitmapBuilder.DrawArc(0, 0, 115, startAngle, 180, this.GetArcColor(action), this.ArcWidth);
                    }
                }

                if (isVertical)
                {
                    // The two slots sit 70 pixels either side of the centre, and their arcs start
                    // 180 degrees apart, so each arc covers a different half of the ring. The
                    // horizontal layout uses the same pattern rotated by 90 degrees.
                    WriteActionText(0, 0, -70, 180);
                    WriteActionText(1, 0, 70, 0);
                }
                else
                {
                    WriteActionText(0, -70, 0, 90);
                    WriteActionText(1, 70, 0, 270);
                }
                return bitmapBuilder.ToImage();
            }
        }

        /// <summary>
        /// Buttons 2x1 Horizontal
        /// </summary>
        public class WheelToolGeneric2x1Horizontal : WheelToolGeneric2x1
        {
            public WheelToolGeneric2x1Horizontal()
                : base("Buttons 2x1 Horizontal")
            {
            }

            public WheelToolGeneric2x1Horizontal(String templateDisplayName)
                : base(templateDisplayName)
            {
            }

            /// <summary>
            /// Columns below x = 120 are button 0, and 120 or more is button 1.
            /// </summary>
            protected override Int32 GetButtonIndex(Int32 x, Int32 y) => x < 120 ? 0 : 1;

            protected override BitmapImage CreateImage() => this.CreateImage(false);

            protected override BitmapImage CreateDemoImage()
                => EmbeddedResources.ReadImage("Zalbevan.Zalbevan2Devices.WheelTools.WheelToolGeneric2x1Horizontal.png");
        }

        /// <summary>
        /// Buttons 2x1 Vertical
        /// </summary>
        public class WheelToolGeneric2x1Vertical : WheelToolGeneric2x1
        {
            public WheelToolGeneric2x1Vertical()
                : base("Buttons 2x1 Vertical")
            {
            }

            public WheelToolGeneric2x1Vertical(String templateDisplayName)
                : base(templateDisplayName)
            {
            }

            /// <summary>
            /// Rows below y = 120 are button 0, and 120 or more is button 1.
            /// </summary>
            protected override Int32 GetButtonIndex(Int32 x, Int32 y) => y < 120 ? 0 : 1;

            protected override BitmapImage CreateImage() => this.CreateImage(true);

            protected override BitmapImage CreateDemoImage()
                => EmbeddedResources.ReadImage("Zalbevan.Zalbevan2Devices.WheelTools.WheelToolGeneric2x1Vertical.png");
        }
    }
}
