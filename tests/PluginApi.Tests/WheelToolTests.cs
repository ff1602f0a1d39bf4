namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using SkiaSharp;
    using Xunit;
    using Zalbevan.Devices.Zalbevan2Devices;
    using static Zalbevan.Devices.Zalbevan2Devices.WheelToolGeneric2x1;
    using static Zalbevan.Devices.Zalbevan2Devices.WheelToolGeneric3x1;

    /// <summary>
    /// The wheel is 240x240 pixels with its centre at (120, 120).
    /// </summary>
    public class WheelToolTests
    {
        // Action names starting with "Adj" are adjustments, all others commands.
        private static String A(String name) => ActionString.ToString("Test", name, null);

        /// <summary>
        /// The reset form is what a double tap on an adjustment executes.
        /// </summary>
        private static String Reset(String name) => new ActionString(A(name)).ToResetString();

        /// <summary>
        /// "Adjustment" is NoAction when null. "Actions" is the comma-joined action strings, in
        /// slot order.
        /// </summary>
        private static Dictionary<String, String> P(String adjustment, params String[] actions)
            => new Dictionary<String, String> { ["Adjustment"] = adjustment == null ? ActionString.NoAction : A(adjustment), ["Actions"] = String.Join(",", actions.Select(A)) };

        /// <summary>
        /// By default the touch lands on the wheel's centre.
        /// </summary>
        private static DeviceTouchEvent Touch(DeviceTouchEventType type, Int32 x = 120, Int32 y = 120, Int32 dx = 0, Int32 dy = 0)
            => new DeviceTouchEvent(0, DeviceType.Zalbevan20, "wheel", 1, 0, type, 1, x, y, dx, dy);

        /// <summary>
        /// An fn turn is marked by a 1 in the argument before the clicks.
        /// </summary>
        private static DeviceEncoderEvent Turn(Int32 clicks, Boolean fn = false) => new DeviceEncoderEvent(0, DeviceType.Zalbevan20, "wheel", 1, fn ? 1 : 0, clicks);

        /// <summary>A wheel page holding a tool, as the device service runs it: what the tool asks for and requests is recorded.</summary>
        private sealed class Wheel
        {
            public readonly WheelTool Tool;
            public readonly RecordingNativeMethods Native = new RecordingNativeMethods();
            public readonly List<String> Executed = new List<String>();
            public readonly List<String> ImagesAsked = new List<String>();
            public readonly List<String> NamesAsked = new List<String>();
            public readonly List<SKBitmap> Drawn = new List<SKBitmap>();
            public readonly SemaphoreSlim DrawSignal = new SemaphoreSlim(0);
            public Int32 Vibrations;

            public Wheel(WheelTool tool, Dictionary<String, String> parameters = null, Object owner = null)
            {
                this.Tool = tool;
                // A null action string maps to no action. The "Adj" prefix decides between
                // adjustment and command. ImagesAsked and Drawn are locked because draws can come
                // from the tools' timers.
                tool.SetActions(
                    s => s == null ? null : new PluginAction(!new ActionString(s).ActionName.StartsWith("Adj"), s, s, "", "", false, true, null),
                    (s, size) => { lock (this.ImagesAsked) { this.ImagesAsked.Add(s); } return WhiteImage(); },
                    (s, size) => { this.NamesAsked.Add(s); return new ActionString(s).ActionName; });
                // Recorded as "action|diff". Commands come with a diff of 0.
                tool.ExecuteRequest += (s, e) => this.Executed.Add(e.ActionName + "|" + e.ValueDiff);
                tool.VibrateRequest += (s, e) => this.Vibrations++;
                tool.DrawRequest += (s, e) =>
                {
                    lock (this.Drawn) { this.Drawn.Add(SKBitmap.Decode(e.Image.ToArray())); }
                    // One release per draw, so a test can wait for a given number of redraws.
                    this.DrawSignal.Release();
                };
                // Init comes before Start. The fake API offers only native methods, and every
                // other call throws.
                tool.Init(new FakeNativeApi(this.Native), null, owner, parameters);
                tool.Start();
            }

            /// <summary>
            /// Renders the current state on demand, whether or not a draw was requested.
            /// </summary>
            public SKBitmap Image()
            {
                using (var image = this.Tool.GetImage())
                {
                    return SKBitmap.Decode(image.ToArray());
                }
            }
        }

        private static BitmapImage WhiteImage()
        {
            // Action images are plain white, so the layout test finds them as white pixels.
            using (var builder = new BitmapBuilder(PluginImageSize.Width90))
            {
                builder.Clear(BitmapColor.White);
                return builder.ToImage();
            }
        }

        /// <summary>
        /// New instances on every call, since each test starts and stops the tools.
        /// </summary>
        private static WheelTool[] AllTools() => new WheelTool[]
        {
            new WheelToolDefault(), new WheelToolMousePad(), new WheelToolStarField(), new WheelToolAnalogClock(),
            new WheelToolGeneric1x1(), new WheelToolGeneric2x1Horizontal(), new WheelToolGeneric2x1Vertical(),
            new WheelToolGeneric2x2(), new WheelToolGeneric2x2Cross(), new WheelToolGeneric3x1Horizontal(),
            new WheelToolGeneric3x1Vertical(), new WheelToolGenericAxes(), new WheelToolGenericList(),
        };

        [Fact]
        public void StartedToolsDrawWheelSizedImages()
        {
            foreach (var tool in AllTools())
            {
                var wheel = new Wheel(tool);
                tool.Pause();
                tool.Resume();
                tool.Stop();
                // The last draw, made after pause, resume and stop, must still be wheel-sized.
                var drawn = wheel.Drawn.Last();
                Assert.True(drawn.Width == 240 && drawn.Height == 240, tool.TemplateName);
                using (var demo = tool.GetDemoImage(null, null))
                {
                    Assert.Equal(240, demo.Width);
                }
            }
        }

        [Fact]
        public void AnimatedToolsRedrawOnTimer()
        {
            foreach (var tool in new WheelTool[] { new WheelToolAnalogClock(), new WheelToolStarField() })
            {
                var wheel = new Wheel(tool);
                // The first signal may be the draw from Start. Only a timer redraw can supply the
                // second.
                Assert.True(wheel.DrawSignal.Wait(3000) && wheel.DrawSignal.Wait(3000), tool.TemplateName);
                tool.Stop();
            }
        }

        [Fact]
        public void TouchesAndTurnsBecomeExecuteAndVibrateRequests()
        {
            // The 2x2 slots go top-left, top-right, bottom-right, bottom-left.
            var wheel = new Wheel(new WheelToolGeneric2x2(), P(null, "Cmd1", "Adj1", "Cmd2", "Adj2"));
            // A touch down alone executes nothing.
            wheel.Tool.ProcessTouchEvent(Touch(DeviceTouchEventType.TouchDown, 60, 60));
            wheel.Tool.ProcessTouchEvent(Touch(DeviceTouchEventType.Tap, 60, 60));
            // A tap on an adjustment selects it rather than executing it, so the turn of 3 goes to
            // Adj1.
            wheel.Tool.ProcessTouchEvent(Touch(DeviceTouchEventType.Tap, 180, 60));
            wheel.Tool.ProcessEncoderEvent(Turn(3));
            // A double tap on the bottom-left Adj2 executes its reset.
            wheel.Tool.ProcessTouchEvent(Touch(DeviceTouchEventType.DoubleTap, 60, 180));
            Assert.Equal(new[] { A("Cmd1") + "|0", A("Adj1") + "|3", Reset("Adj2") + "|0" }, wheel.Executed);
            Assert.Equal(2, wheel.Vibrations);
            // Only the draw from Start happens; these touches do not redraw.
            Assert.Single(wheel.Drawn);
        }

        [Fact]
        public void CrossTapsHitTheSectorsTheyAreDrawnIn()
        {
            var wheel = new Wheel(new WheelToolGeneric2x2Cross(), P(null, "Cmd1", "Cmd2", "Cmd3", "Cmd4"));
            // The taps land near the top, right, bottom and left edges, and the actions go round
            // clockwise from the top.
            foreach (var (x, y) in new[] { (120, 10), (230, 120), (120, 230), (10, 120) })
            {
                wheel.Tool.ProcessTouchEvent(Touch(DeviceTouchEventType.Tap, x, y));
            }
            Assert.Equal(new[] { "Cmd1", "Cmd2", "Cmd3", "Cmd4" }.Select(n => A(n) + "|0"), wheel.Executed);
        }

        [Fact]
        public void MousePadMovesAndClicksThroughNativeMethods()
        {
            var wheel = new Wheel(new WheelToolMousePad());
            wheel.Tool.ProcessTouchEvent(Touch(DeviceTouchEventType.Tap));
            wheel.Tool.ProcessTouchEvent(Touch(DeviceTouchEventType.TwoFingerTap));
            wheel.Tool.ProcessTouchEvent(Touch(DeviceTouchEventType.DoubleTap));
            wheel.Tool.ProcessTouchEvent(Touch(DeviceTouchEventType.Move, dx: 5, dy: -3));
            wheel.Tool.ProcessEncoderEvent(Turn(2));
            // An fn turn is not forwarded as a wheel move.
            wheel.Tool.ProcessEncoderEvent(Turn(4, fn: true));
            Assert.Equal(new[] { "Click Left", "Click Right", "DoubleClick Left", "Move 5 -3", "Wheel 2" }, wheel.Native.Calls);
        }

        [Fact]
        public void TemplatesLayOutActionImages()
        {
            // Each case: the tool, then the centre of each action's image on the 240x240 wheel.
            var cases = new (WheelTool Tool, Int32[] Points)[]
            {
                (new WheelToolGeneric1x1(), new[] { 115, 115 }),
                (new WheelToolGeneric2x1Horizontal(), new[] { 45, 115, 185, 115 }),
                (new WheelToolGeneric2x1Vertical(), new[] { 115, 45, 115, 185 }),
                (new WheelToolGeneric2x2(), new[] { 75, 75, 165, 75, 165, 165, 75, 165 }),
                (new WheelToolGeneric2x2Cross(), new[] { 120, 53, 200, 120, 120, 187, 40, 120 }),
                (new WheelToolGeneric3x1Horizontal(), new[] { 35, 115, 115, 115, 195, 115 }),
                (new WheelToolGeneric3x1Vertical(), new[] { 115, 35, 115, 115, 115, 195 }),
            };
            foreach (var (tool, points) in cases)
            {
                // One command per coordinate pair.
                var names = Enumerable.Range(1, points.Length / 2).Select(i => "Cmd" + i).ToArray();
                var wheel = new Wheel(tool, P(null, names));
                var image = wheel.Image();
                for (var i = 0; i < points.Length; i += 2)
                {
                    Assert.True(image.GetPixel(points[i], points[i + 1]) == SKColors.White, $"{tool.TemplateName} action {i / 2}");
                }
                // Each image is asked for once, in action order.
                Assert.Equal(names.Select(A), wheel.ImagesAsked);
            }
        }

        [Fact]
        public void ListsWriteTheActionNames()
        {
            foreach (var tool in new WheelTool[] { new WheelToolGenericAxes(), new WheelToolGenericList() })
            {
                var wheel = new Wheel(tool, P(null, "AdjX", "AdjY"));
                var image = wheel.Image();
                Assert.Equal(new[] { A("AdjX"), A("AdjY") }, wheel.NamesAsked);
                // The names are written as non-black pixels on black.
                Assert.Contains(Enumerable.Range(0, 240 * 240), p => image.GetPixel(p % 240, p / 240) != SKColors.Black);
            }
        }

        [Fact]
        public void FnTurnSelectsTheNextAdjustmentSkippingCommandsAndWraps()
        {
            // Nothing is selected at first. Fn +1 picks AdjA, then AdjB, skipping Cmd, then wraps
            // to AdjA, and -1 wraps back to AdjB. Each selection vibrates once.
            var wheel = new Wheel(new WheelToolGeneric3x1Vertical(), P(null, "AdjA", "Cmd", "AdjB"));
            foreach (var clicks in new[] { 1, 1, 1, -1 })
            {
                wheel.Tool.ProcessEncoderEvent(Turn(clicks, fn: true));
                wheel.Tool.ProcessEncoderEvent(Turn(1));
            }
            Assert.Equal(new[] { "AdjA", "AdjB", "AdjA", "AdjB" }.Select(n => A(n) + "|1"), wheel.Executed);
            Assert.Equal(4, wheel.Vibrations);
        }

        [Fact]
        public void ListSwipesStopAtTheEndsAndDoubleTapResets()
        {
            var wheel = new Wheel(new WheelToolGenericList(), P(null, "AdjA", "AdjB"));
            // Three up-swipes over two items: the first selects AdjA, the second AdjB, and the
            // third stops at the end without vibrating.
            foreach (var dy in new[] { -5, -5, -5 })
            {
                wheel.Tool.ProcessTouchEvent(Touch(DeviceTouchEventType.VerticalSwipe, dy: dy));
            }
            wheel.Tool.ProcessTouchEvent(Touch(DeviceTouchEventType.DoubleTap));
            Assert.Equal(new[] { Reset("AdjB") + "|0" }, wheel.Executed);
            Assert.Equal(2, wheel.Vibrations);
            // A new list has no actions yet: a swipe finds nothing to select.
            var empty = new Wheel(new WheelToolGenericList());
            empty.Tool.ProcessTouchEvent(Touch(DeviceTouchEventType.VerticalSwipe, dy: -5));
            Assert.Equal(0, empty.Vibrations);
        }

        [Fact]
        public void TwoAdjustmentsToggleOnTapAndResetOnDoubleTap()
        {
            var wheel = new Wheel(new WheelToolGeneric2x1Horizontal(), P("AdjA", "AdjA", "AdjB"));
            wheel.Tool.ProcessTouchEvent(Touch(DeviceTouchEventType.Tap, 60));
            wheel.Tool.ProcessTouchEvent(Touch(DeviceTouchEventType.DoubleTap, 60));
            // The sleeps space the touches out in time, and their lengths are part of what this
            // test expects.
            Thread.Sleep(400);
            wheel.Tool.ProcessTouchEvent(Touch(DeviceTouchEventType.Tap, 60));
            Thread.Sleep(800);
            wheel.Tool.ProcessEncoderEvent(Turn(1));
            Assert.Equal(new[] { Reset("AdjA") + "|0", A("AdjB") + "|1" }, wheel.Executed);
        }

        [Fact]
        public void AxesScaleTurnsAndMovesByTheirRatiosAndDoubleTapResetsAll()
        {
            var parameters = P("AdjZ", "AdjX", "AdjY");
            parameters["AdjustmentRatio"] = "4";
            parameters["ActionsRatio"] = "3,-2";
            var wheel = new Wheel(new WheelToolGenericAxes(), parameters);
            // Turn 2 with ratio 4 gives 8, and dx 2 with ratio 3 gives 6. dy -5 with ratio -2
            // gives 2, the truncated quotient of -5 by -2.
            wheel.Tool.ProcessEncoderEvent(Turn(2));
            wheel.Tool.ProcessTouchEvent(Touch(DeviceTouchEventType.Move, dx: 2, dy: -5));
            // A double tap resets all three, adjustment first, then the actions in order.
            wheel.Tool.ProcessTouchEvent(Touch(DeviceTouchEventType.DoubleTap));
            Assert.Equal(new[] { A("AdjZ") + "|8", A("AdjX") + "|6", A("AdjY") + "|2", Reset("AdjZ") + "|0", Reset("AdjX") + "|0", Reset("AdjY") + "|0" }, wheel.Executed);
        }

        [Fact]
        public void WheelPageParameterChangesReachTheTool()
        {
            var page = new PluginLayout2WheelPage("page", "Page", "WheelToolGeneric1x1", P(null, "Cmd1"));
            // Passing the page as owner ties the tool to the page's parameter changes.
            var wheel = new Wheel(new WheelToolGeneric1x1(), page.Parameters, page);
            page.ModifyParameter("Actions", A("Cmd2"));
            Assert.True(wheel.DrawSignal.Wait(3000));
            wheel.Tool.ProcessTouchEvent(Touch(DeviceTouchEventType.Tap));
            // Only the new action runs; Cmd1 is gone.
            Assert.Equal(new[] { A("Cmd2") + "|0" }, wheel.Executed);
        }

        /// <summary>
        /// Only GetNativeMethods works. Any other use throws, so a tool that needs more fails
        /// loudly.
        /// </summary>
        private sealed class FakeNativeApi : INativeApi
        {
            private readonly INativeMethods _nativeMethods;

            public FakeNativeApi(INativeMethods nativeMethods) => this._nativeMethods = nativeMethods;

            public INativeMethods GetNativeMethods() => this._nativeMethods;

            public void Start() => throw new NotSupportedException();
            public void Stop() => throw new NotSupportedException();
            public IZalbevanMidiDevices GetZalbevanMidiDevices() => throw new NotSupportedException();
            public Midi.IMidiDevice GetMidiDevice() => throw new NotSupportedException();
            public INativeKeyboard GetNativeKeyboard() => throw new NotSupportedException();
            public INativeUsbEvents GetNativeUsbEvents() => throw new NotSupportedException();
            public INativeSystemEvents GetNativeSystemEvents() => throw new NotSupportedException();
            public INativeGui GetNativeGui() => throw new NotSupportedException();
            public INativeProcessEvents GetNativeProcessEvents() => throw new NotSupportedException();
            public INativeBluetooth GetNativeBluetooth() => throw new NotSupportedException();
            public INativeOverlay GetNativeOverlay() => throw new NotSupportedException();
            public INativeSoundPlayer CreateNativeSoundPlayer() => throw new NotSupportedException();
            public INativeService GetNativeService() => throw new NotSupportedException();
            public INativeBlock GetNativeBlock() => throw new NotSupportedException();
        }
    }
}
