namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading;
    using System.Timers;

    /// <summary>
    /// Handles the base wheel action.
    /// </summary>
    public abstract class WheelTool
    {
        /// <summary>Requests the wheel tool to execute a specified action.</summary>
        public event EventHandler<WheelToolExecuteRequestEventArgs> ExecuteRequest;

        /// <summary>Requests the wheel tool to draw an image.</summary>
        public event EventHandler<WheelToolDrawRequestEventArgs> DrawRequest;

        /// <summary>Requests the wheel tool to vibrate.</summary>
        public event EventHandler<WheelToolVibrateRequestEventArgs> VibrateRequest;

        /// <summary>Gets an indicator (true/false) if the wheel tool is started.</summary>
        public Boolean IsStarted { get; private set; } = false;

        /// <summary>Gets an indicator (true/false) if the wheel tool is paused.</summary>
        public Boolean IsPaused { get; private set; } = false;

        /// <summary>Gets the original type name.</summary>
        public String TemplateName => GetType().Name;

        /// <summary>Gets the template display name.</summary>
        public String TemplateDisplayName { get; }

        /// <summary>Gets the template group name.</summary>
        public String TemplateGroupName { get; }

        /// <summary>
        /// Gets or sets the plugin action display name.
        /// </summary>
        public String TemplateDescription { get; protected set; }

        /// <summary>Gets the native API.</summary>
        protected INativeApi NativeApi { get; private set; }

        /// <summary>Gets the native API.</summary>
        protected INativeMethods NativeMethods { get; private set; }

        /// <summary>Gets the plugin instance.</summary>
        protected Plugin Plugin { get; private set; }

        /// <summary>Gets the wheel tool owner (wheel page).</summary>
        protected Object Owner { get; private set; }

        /// <summary>Gets an indicator (true/false) if the wheel tool is configurable.</summary>
        public virtual Boolean IsConfigurable => false;

        /// <summary>Gets an indicator (true/false) if the wheel tool must be locked on start.</summary>
        public Boolean LockOnStart { get; protected set; } = false;

        /// <summary>Lock object for starting and stopping the wheel tool.</summary>
        private readonly Object _startStopLockObject = new Object();

        /// <summary>Parameters dictionary in case-insensitive mode.</summary>
        protected readonly StringDictionaryNoCase _parameters = new StringDictionaryNoCase();

        /// <summary>
        /// Draw timer.
        /// </summary>
        private readonly System.Timers.Timer _drawTimer = new System.Timers.Timer();

        /// <summary>Function that returns a plugin action for a specified name.</summary>
        private Func<String, PluginAction> _actionGetPluginAction = null;

        /// <summary>Function that returns a bitmap image for a specified plugin action name and image size.</summary>
        private Func<String, PluginImageSize, BitmapImage> _actionGetActionImage = null;

        /// <summary>Function that returns a display name for a specified plugin action name and image size.</summary>
        private Func<String, PluginImageSize, String> _actionGetActionDisplayName = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="WheelTool"/> class.
        /// </summary>
        /// <param name="templateDisplayName">Template display name.</param>
        /// <param name="templateGroupName">Template group name.</param>
        protected WheelTool(String templateDisplayName, String templateGroupName)
        {
            // Only the display name is checked for null; a null group name is stored as is.
            templateDisplayName.CheckNullArgument(nameof(templateDisplayName));

            this.TemplateDisplayName = templateDisplayName;
            this.TemplateGroupName = templateGroupName;
            //
            this._drawTimer.AutoReset = false;
            // With AutoReset off, each DrawDelayed call yields at most one redraw per interval, no
            // matter how many requests arrive before the timer fires.
            this._drawTimer.Elapsed += this.OnDrawTimerElapsed;
        }

        /// <summary>
        /// Gets wheel tool parameters.
        /// </summary>
        /// <returns>Returns a read-only dictionary containing wheel parameters.</returns>
        public IReadOnlyDictionary<String, String> GetParameters() => this._parameters;

        /// <summary>
        /// Sets default wheel parameters.
        /// </summary>
        /// <param name="parameters">Wheel parameters dictionary.</param>
        public virtual void SetDefaultParameters(Dictionary<String, String> parameters) => parameters?.Clear();

        /// <summary>
        /// Sets the function that returns a plugin action for a specified plugin action name.
        /// </summary>
        /// <param name="actionGetPluginAction">Function that returns a <see cref="PluginAction"/> for a specified plugin action name.</param>
        /// <param name="actionGetActionImage">Function that returns an image for a specified plugin action name and image size.</param>
        /// <param name="actionGetActionDisplayName">Function that returns a display name for a specified plugin action name and image size.</param>
        public void SetActions(Func<String, PluginAction> actionGetPluginAction, Func<String, PluginImageSize, BitmapImage> actionGetActionImage, Func<String, PluginImageSize, String> actionGetActionDisplayName)
        {
            // Any of these may be null, in which case the matching Get helper below returns null
            // instead of throwing.
            this._actionGetPluginAction = actionGetPluginAction;
            this._actionGetActionImage = actionGetActionImage;
            this._actionGetActionDisplayName = actionGetActionDisplayName;
        }

        /// <summary>
        /// Initializes wheel tool parameters.
        /// </summary>
        /// <param name="nativeApi">The native API.</param>
        /// <param name="plugin">The plugin instance.</param>
        /// <param name="owner">The wheel tool owner (wheel page).</param>
        /// <param name="parameters">Wheel tool parameters dictionary.</param>
        public void Init(INativeApi nativeApi, Plugin plugin, Object owner, Dictionary<String, String> parameters)
        {
            this.NativeApi = nativeApi;
            // NativeMethods stays null when no native API is given, as in GetDemoImage callers
            // that pass null; tools that call NativeMethods then need a real API.
            this.NativeMethods = this.NativeApi?.GetNativeMethods();
            this.Plugin = plugin;
            this.Owner = owner;
            if (owner is PluginLayout2WheelPage wheelPage)
            {
                wheelPage.ParameterModified += this.OnWheelPageParameterModified;
            }
            this.UpdateParameters(parameters);
        }

        /// <summary>
        /// Updates parameters.
        /// </summary>
        /// <param name="parameters">Parameters dictionary.</param>
        public void UpdateParameters(Dictionary<String, String> parameters)
        {
            if (parameters == null)
            {
                // A null dictionary falls back to the tool's defaults; note that this path does
                // not clear old values unless the override does, while the base override clears
                // them.
                this.SetDefaultParameters(this._parameters);
            }
            else
            {
                // Clear before adding so keys removed by the caller do not linger from an earlier
                // call.
                this._parameters.Clear();
                this._parameters.AddRange(parameters);
            }
            // OnInit runs after every parameter update, not just the first, so overrides must
            // tolerate repeated calls.
            this.OnInit();
        }

        /// <summary>
        /// Starts the wheel tool.
        /// </summary>
        public void Start()
        {
            lock (this._startStopLockObject)
            {
                // The lock plus this check make repeated Start calls a no-op, so OnStart runs once
                // per start.
                if (!this.IsStarted)
                {
                    this.OnStart();
                    // IsStarted is set only after OnStart returns; if OnStart throws, the tool
                    // stays stopped and Start can be retried.
                    this.IsStarted = true;
                }
            }
        }

        /// <summary>
        /// Stops the wheel tool.
        /// </summary>
        public void Stop()
        {
            lock (this._startStopLockObject)
            {
                if (this.IsStarted)
                {
                    // The flag is cleared before OnStop so that draws racing with the stop see
                    // CanDraw false and skip.
                    this.IsStarted = false;
                    this.OnStop();
                }
            }
        }

        /// <summary>
        /// Pauses the wheel tool.
        /// </summary>
        public void Pause()
        {
            // Pause is not guarded by the start lock or by IsPaused, so OnPause may run more than
            // once.
            this.IsPaused = true;
            this.OnPause();
        }

        /// <summary>
        /// Resumes the wheel tool.
        /// </summary>
        public void Resume()
        {
            // Resume only acts after a Pause, so a stray Resume does not restart timers in
            // OnResume.
            if (this.IsPaused)
            {
                this.IsPaused = false;
                this.OnResume();
                // Force redraw
                this.Draw();
            }
        }

        /// <summary>
        /// Handles WheelPage parameter modified event.
        /// </summary>
        private void OnWheelPageParameterModified(Object sender, PluginLayout2WheelPage.WheelPageParameterModifiedEventArgs e)
        {
            // The tool holds a copy of the page's parameters, so the new value is taken over first.
            this._parameters[e.ParameterName] = ((PluginLayout2WheelPage)sender).Parameters[e.ParameterName];
            this.OnParameterModified(e.ParameterName);
        }

        /// <summary>
        /// Handles an action.
        /// </summary>
        /// <param name="actionName">The action name.</param>
        /// <param name="actionParameter">The action parameter.</param>
        /// <param name="valueDiff">Value diff (usually delta of mouse wheel).</param>
        /// <returns>Returns an indicator if the action was handled (true/false).</returns>
        public Boolean ProcessAction(String actionName, String actionParameter, Int32 valueDiff) => this.OnAction(actionName, actionParameter, valueDiff);

        /// <summary>
        /// Handles encoder event.
        /// </summary>
        /// <param name="deviceEncoderEvent">The device encoder event.</param>
        public void ProcessEncoderEvent(DeviceEncoderEvent deviceEncoderEvent) => this.OnEncoderEvent(deviceEncoderEvent);

        /// <summary>
        /// Handles touch event.
        /// </summary>
        /// <param name="deviceTouchEvent">The device touch event.</param>
        public void ProcessTouchEvent(DeviceTouchEvent deviceTouchEvent) => this.OnTouchEvent(deviceTouchEvent);

        /// <summary>
        /// Invoked when the wheel tool is initialized.
        /// </summary>
        protected virtual void OnInit()
        {
        }

        /// <summary>
        /// Invoked when the wheel tool is started.
        /// </summary>
        protected virtual void OnStart()
        {
        }

        /// <summary>
        /// Invoked when the wheel tool is stopped.
        /// </summary>
        protected virtual void OnStop()
        {
        }

        /// <summary>
        /// Invoked when the wheel tool is paused.
        /// </summary>
        protected virtual void OnPause()
        {
        }

        /// <summary>
        /// Invoked when the wheel tool is resumed.
        /// </summary>
        protected virtual void OnResume()
        {
        }

        /// <summary>
        /// Invoked after a wheel tool parameter has been modified.
        /// </summary>
        /// <param name="parameterName">The name of the modified parameter.</param>
        protected virtual void OnParameterModified(String parameterName) => this.Draw();

        /// <summary>
        /// Invoked when an action is requested.
        /// </summary>
        /// <param name="actionName">The action name.</param>
        /// <param name="actionParameter">The action parameter.</param>
        /// <param name="valueDiff">Value diff (usually delta of mouse wheel).</param>
        /// <returns>Returns an indicator if the action was handled (true/false).</returns>
        protected virtual Boolean OnAction(String actionName, String actionParameter, Int32 valueDiff) => false;

        /// <summary>
        /// Invoked when an encoder event has been received.
        /// </summary>
        /// <param name="encoderEvent">Encoder event.</param>
        protected virtual void OnEncoderEvent(DeviceEncoderEvent encoderEvent)
        {
        }

        /// <summary>
        /// Invoked when an touch event has been received.
        /// </summary>
        /// <param name="touchEvent">Touch event.</param>
        protected virtual void OnTouchEvent(DeviceTouchEvent touchEvent)
        {
        }

        /// <summary>
        /// Returns an image for designing the wheel.
        /// </summary>
        /// <param name="nativeApi">Native API.</param>
        /// <param name="plugin">The plugin instance.</param>
        public virtual BitmapImage GetDemoImage(INativeApi nativeApi, Plugin plugin)
        {
            // Passing a null owner and null parameters loads the default parameters for the demo.
            this.Init(nativeApi, plugin, null, null);
            var image = this.CreateDemoImage();
            // Returned image will be disposed by the caller, copy is not needed
            return image;
        }

        /// <summary>
        /// Creates a demo image.
        /// </summary>
        protected virtual BitmapImage CreateDemoImage() => this.CreateImage();

        /// <summary>
        /// Returns an image of the wheel.
        /// </summary>
        public virtual BitmapImage GetImage()
        {
            return this.CreateImage();
        }

        /// <summary>
        /// Creates a bitmap image of the wheel.
        /// </summary>
        protected abstract BitmapImage CreateImage();

        /// <summary>
        /// Creates new bitmap builder.
        /// </summary>
        protected BitmapBuilder CreateBitmapBuilder() => new BitmapBuilder(240, 240);

        /// <summary>
        /// Gets a parameter.
        /// </summary>
        /// <param name="parameterName">Parameter name.</param>
        /// <param name="defaultValue">Default value if the parameter doesn't exist.</param>
        protected String GetParameter(String parameterName, String defaultValue = null) => this._parameters.TryGetValueSafe(parameterName, out var parameterValue) ? parameterValue : defaultValue;

        /// <summary>
        /// Gets parameters.
        /// </summary>
        /// <param name="parameterName">Parameter name.</param>
        /// <param name="expectedCount">Expected columns in parameter.</param>
        protected String[] GetParameters(String parameterName, Int32 expectedCount = -1)
        {
            var parameters = new List<String>();
            var parameterString = this.GetParameter(parameterName, "");
            // Commas and semicolons both separate values and empty entries are dropped, so
            // "a,,b;c" gives three values.
            var values = parameterString.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var value in values)
            {
                parameters.Add(value);
            }
            // Pads with empty strings up to expectedCount so callers can index safely; the default
            // of -1 adds nothing, and extra values are never trimmed.
            while (parameters.Count < expectedCount)
            {
                parameters.Add("");
            }
            return parameters.ToArray();
        }

        /// <summary>
        /// Executes a GUI action via the specified (mouse wheel) diff value.
        /// </summary>
        /// <param name="actionName">Action name.</param>
        /// <param name="actionParameter">Action parameter.</param>
        /// <param name="valueDiff">Value diff (usually delta of mouse wheel).</param>
        protected void ExecuteAction(String actionName, String actionParameter, Int32 valueDiff)
        {
            // Names starting with '@' belong to the generic plugin rather than this tool's plugin,
            // as with the "@MouseWheel" default of the clock.
            var pluginName = actionName.StartsWith('@') ? CommonStrings.GenericPluginName : this.Plugin?.Name;
            var actionNameWithParameter = ActionString.ToString(pluginName, actionName, actionParameter);
            this.ExecuteAction(actionNameWithParameter, valueDiff);
        }

        /// <summary>
        /// Executes an action with via the specified value diff.
        /// </summary>
        /// <param name="actionName">Action name without plugin name.</param>
        /// <param name="valueDiff">Value diff (usually delta of mouse wheel).</param>
        protected void ExecuteAction(String actionName, Int32 valueDiff)
        {
            // A missing subscriber is only logged; the action is then silently dropped.
            if (this.ExecuteRequest == null)
            {
                Tracer.Error("ExecuteRequest is null");
            }
            this.ExecuteRequest?.Invoke(this, new WheelToolExecuteRequestEventArgs(actionName, valueDiff));
        }

        /// <summary>
        /// Handles draw timer Elapsed event.
        /// </summary>
        private void OnDrawTimerElapsed(Object sender, ElapsedEventArgs e)
        {
            this.Draw();
        }

        /// <summary>
        /// Delayed drawing.
        /// </summary>
        protected void DrawDelayed(Int32 interval = 100)
        {
            // While a delayed draw is pending, later calls neither restart nor shorten it, so the
            // first interval wins.
            if (!this._drawTimer.Enabled)
            {
                this._drawTimer.Interval = interval;
                this._drawTimer.Start();
            }
        }

        /// <summary>
        /// Draws the wheel.
        /// </summary>
        protected void Draw()
        {
            if (!this.CanDraw())
            {
                return;
            }
            // The image is disposed right after the request event returns, so DrawRequest handlers
            // must copy it if they keep it.
            using (var wheelImage = this.CreateImage())
            {
                this.Draw(wheelImage);
            }
        }

        /// <summary>
        /// Draws the specified bitmap.
        /// </summary>
        /// <param name="bitmap">Bitmap to draw to.</param>
        protected void Draw(BitmapImage bitmap)
        {
            // CanDraw is checked again because this overload can be called directly by derived
            // tools.
            if (!this.CanDraw() || bitmap == null)
            {
                return;
            }
            this.DrawRequest?.Invoke(this, new WheelToolDrawRequestEventArgs(bitmap));
        }

        /// <summary>
        /// Checks if the tool can draw.
        /// </summary>
        private Boolean CanDraw() => this.IsStarted && !this.IsPaused;

        /// <summary>
        /// Vibrate feedback.
        /// </summary>
        /// <param name="waveformIndex">Waveform index for the vibration (-1 for default).</param>
        protected void Vibrate(Int32 waveformIndex = -1) => this.VibrateRequest?.Invoke(this, new WheelToolVibrateRequestEventArgs(waveformIndex));

        /// <summary>
        /// Gets a plugin action for the specified plugin action name.
        /// </summary>
        /// <param name="actionName">Action name.</param>
        protected PluginAction GetPluginAction(String actionName) => this._actionGetPluginAction?.Invoke(actionName);

        /// <summary>
        /// Gets an image for the specified plugin action name and image size.
        /// </summary>
        /// <param name="actionName">Plugin action name.</param>
        /// <param name="imageSize">Image size.</param>
        protected BitmapImage GetActionImage(String actionName, PluginImageSize imageSize) => this._actionGetActionImage?.Invoke(actionName, imageSize);

        /// <summary>
        /// Gets a display name for the specified plugin action name and image size.
        /// </summary>
        /// <param name="actionName">Plugin action name.</param>
        /// <param name="imageSize">Image size.</param>
        protected String GetActionDisplayName(String actionName, PluginImageSize imageSize) => this._actionGetActionDisplayName?.Invoke(actionName, imageSize);
    }

    /// <summary>
    /// Contains event arguments for wheel tool execute request.
    /// </summary>
    public class WheelToolExecuteRequestEventArgs
    {
        /// <summary>
        /// Gets the action name.
        /// </summary>
        public String ActionName { get; }

        /// <summary>
        /// Gets the value diff (usually delta of mouse wheel).
        /// </summary>
        public Int32 ValueDiff { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WheelToolExecuteRequestEventArgs"/> class.
        /// </summary>
        /// <param name="actionName">Action name.</param>
        /// <param name="valueDiff">Value diff (usually delta of mouse wheel).</param>
        public WheelToolExecuteRequestEventArgs(String actionName, Int32 valueDiff)
        {
            this.ActionName = actionName;
            this.ValueDiff = valueDiff;
        }
    }

    /// <summary>
    /// Contains event arguments for wheel tool draw requests.
    /// </summary>
    public class WheelToolDrawRequestEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the image to be drawn.
        /// </summary>
        public BitmapImage Image { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WheelToolDrawRequestEventArgs"/> class.
        /// </summary>
        /// <param name="image">Image to be drawn.</param>
        public WheelToolDrawRequestEventArgs(BitmapImage image) => this.Image = image;
    }

    /// <summary>
    /// Contains event arguments for wheel tool vibration requests.
    /// </summary>
    public class WheelToolVibrateRequestEventArgs
    {
        /// <summary>
        /// Gets the vibration waveform index (-1 for default).
        /// </summary>
        public Int32 WaveformIndex { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WheelToolVibrateRequestEventArgs"/> class.
        /// </summary>
        /// <param name="waveformIndex">Vibration waveform index (-1 for default).</param>
        public WheelToolVibrateRequestEventArgs(Int32 waveformIndex) => this.WaveformIndex = waveformIndex;
    }

    /// <summary>
    /// Contains information regarding an analog clock wheel tool.
    /// </summary>
    public sealed class WheelToolAnalogClock : WheelToolGeneric, IDisposable
    {
        /// <summary>
        /// Lock object for drawing.
        /// </summary>
        private readonly Object _lockObject = new Object();

        /// <summary>
        /// Bitmap builder to draw the clock.
        /// </summary>
        private readonly BitmapBuilder _bitmapBuilder;

        /// <summary>
        /// Timer to update the clock every second.
        /// </summary>
        private readonly System.Timers.Timer _timer = new System.Timers.Timer(1000);

        /// <summary>
        /// Background image.
        /// </summary>
        private readonly BitmapImage _backgroundImage;

        /// <summary>
        /// First color (white).
        /// </summary>
        private readonly BitmapColor _color1 = BitmapColor.White;

        /// <summary>
        /// Second color.
        /// </summary>
        private readonly BitmapColor _color2 = new BitmapColor(0xFFD300E3);

        /// <summary>
        /// Initializes a new instance of the <see cref="WheelToolAnalogClock"/> class.
        /// </summary>
        public WheelToolAnalogClock() : base("Analog Clock", "Tools", 1)
        {
            // Each clock instance reads its own background image and owns it until Dispose.
            this._backgroundImage = EmbeddedResources.ReadImage("Zalbevan.Zalbevan2Devices.WheelTools.WheelToolAnalogClock.png");
            this._bitmapBuilder = this.CreateBitmapBuilder();
        }

        /// <summary>
        /// Sets default wheel parameters.
        /// </summary>
        /// <param name="parameters">Wheel parameters dictionary.</param>
        public override void SetDefaultParameters(Dictionary<String, String> parameters)
        {
            parameters.Clear();
            // Defaults map adjustment to the generic mouse wheel and the button to the generic
            // clock action.
            parameters.Add(WheelToolAnalogClock.AdjustmentParameterName, ActionString.ToString("@MouseWheel", null));
            parameters.Add(WheelToolAnalogClock.ActionsParameterName, ActionString.ToString("@ButtonClock", null));
        }

        /// <summary>
        /// Gets the index of the button under the cursor.
        /// </summary>
        /// <param name="x">Cursor position.</param>
        /// <param name="y">Cursor position.</param>
        protected override Int32 GetButtonIndex(Int32 x, Int32 y) => 0;

        /// <summary>
        /// Invoked when the wheel tool is started.
        /// </summary>
        protected override void OnStart()
        {
            // The handler is attached on start and detached on stop so a stopped clock never
            // redraws; OnStart runs once per start, so it is never attached twice.
            this._timer.Elapsed += this.OnTimerElapsed;
            this._timer.Start();
        }

        /// <summary>
        /// Invoked when the wheel tool is stopped.
        /// </summary>
        protected override void OnStop()
        {
            this._timer.Stop();
            this._timer.Elapsed -= this.OnTimerElapsed;
        }

        /// <summary>
        /// Invoked when the wheel tool is paused.
        /// </summary>
        protected override void OnPause() => this._timer.Stop();

        /// <summary>
        /// Invoked when the wheel tool is resumed.
        /// </summary>
        protected override void OnResume() => this._timer.Start();

        /// <summary>
        /// Handles the elapsed timer event.
        /// </summary>
        private void OnTimerElapsed(Object sender, ElapsedEventArgs e) => this.Draw();

        /// <summary>
        /// Creates a bitmap image of the wheel.
        /// </summary>
        protected override BitmapImage CreateImage() => this.CreateAnalogClockImage(this.IsStarted);

        /// <summary>
        /// Creates a demo image.
        /// </summary>
        protected override BitmapImage CreateDemoImage() => this.CreateAnalogClockImage(false);

        /// <summary>
        /// The shared bitmap builder is not safe for concurrent use, and timer ticks and other
        /// draws can overlap, so drawing is serialized.
        /// </summary>
        private BitmapImage CreateAnalogClockImage(Boolean showSecondHand)
        {
            var lockTaken = false;
            try
            {
                // Waits at most 500 ms; on timeout null is returned, which Draw(BitmapImage)
                // ignores, so one frame is skipped.
                Monitor.TryEnter(this._lockObject, 500, ref lockTaken);
                if (lockTaken)
                {
                    this.DrawAnalogClock(showSecondHand);
                    return this._bitmapBuilder.ToImage();
                }
                else
                {
                    Tracer.Warning($"Failed to draw Analog Clock: LockWithTimeout not taken in {500} ms");
                    return null;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this._lockObject);
                }
            }
        }

        private void DrawAnalogClock(Boolean showSecondHand)
        {
            // The builder is reused, so the transform must be reset before translating to the
            // center again.
            this._bitmapBuilder.ResetMatrix();
            this._bitmapBuilder.SetBackgroundImage(this._backgroundImage);
            this._bitmapBuilder.TranslateToCenter();
            //
            var now = DateTime.Now;
            // Fractional minutes make the minute hand move smoothly; at 10:30:30 this gives 30.5.
            var offsetMinute = now.Minute + (now.Second / 60.0f);
            // Hour stays 0-23 and is divided by 12 below, so 13:00 lands at the same angle as
            // 1:00.
            var offsetHour = now.Hour + (offsetMinute / 60);
            //
            var angle0 = -Math.PI / 2 + (2 * Math.PI) * offsetHour / 12;
            var x0 = 64 * SingleMath.Cos(angle0);
            var y0 = 64 * SingleMath.Sin(angle0);
            this._bitmapBuilder.DrawLine(x0, y0, 0, 0, this._color1, 11);
            this._bitmapBuilder.FillCircle(x0, y0, 5.5f, this._color1);
            //
            angle0 = -Math.PI / 2 + (2 * Math.PI) * offsetMinute / 60;
            x0 = 101 * SingleMath.Cos(angle0);
            y0 = 101 * SingleMath.Sin(angle0);
            this._bitmapBuilder.DrawLine(x0, y0, 0, 0, this._color1, 7);
            this._bitmapBuilder.FillCircle(x0, y0, 3.5f, this._color1);
            //
            if (showSecondHand)
            {
                // The second hand jumps in whole seconds, with no fractional part.
                angle0 = -Math.PI / 2 + (2 * Math.PI) * now.Second / 60;
                //
                x0 = 110 * SingleMath.Cos(angle0);
                y0 = 110 * SingleMath.Sin(angle0);
                //
                var x1 = -22 * SingleMath.Cos(angle0);
                var y1 = -22 * SingleMath.Sin(angle0);
                //
                this._bitmapBuilder.DrawLine(x0, y0, 0, 0, this._color2, 3);
                this._bitmapBuilder.DrawLine(x1, y1, 0, 0, this._color2, 3);
            }
            // The hub is drawn last so it covers where the hands meet.
            this._bitmapBuilder.FillCircle(0, 0, 11, this._color2);
        }

        /// <summary>
        /// The timer is stopped first, and the builder and image are disposed under the drawing
        /// lock, so a tick already drawing finishes before they go.
        /// </summary>
        public void Dispose()
        {
            this._timer.Stop();
            this._timer.Dispose();
            lock (this._lockObject)
            {
                this._backgroundImage.Dispose();
                this._bitmapBuilder.Dispose();
            }
        }
    }

    /// <summary>
    /// Contains information regarding a mouse pad wheel tool.
    /// </summary>
    public class WheelToolMousePad : WheelTool
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WheelToolMousePad"/> class.
        /// </summary>
        public WheelToolMousePad() : base("Mouse Pad", "Tools") => this.LockOnStart = true;

        /// <summary>
        /// Handles touch event.
        /// </summary>
        /// <param name="deviceTouchEvent">The device touch event.</param>
        protected override void OnTouchEvent(DeviceTouchEvent deviceTouchEvent)
        {
            // Touch types other than these four are ignored.
            switch (deviceTouchEvent.EventType)
            {
                case DeviceTouchEventType.Tap:
                    // Ignore FN key for touch
                    this.NativeMethods.MouseClick(MouseButton.Left);
                    break;

                case DeviceTouchEventType.TwoFingerTap:
                    // Ignore FN key for touch
                    this.NativeMethods.MouseClick(MouseButton.Right);
                    break;

                case DeviceTouchEventType.DoubleTap:
                    // Ignore FN key for touch
                    this.NativeMethods.MouseDoubleClick(MouseButton.Left);
                    break;

                case DeviceTouchEventType.Move:
                    // Ignore FN key for touch
                    this.NativeMethods.MouseMove(deviceTouchEvent.DeltaX, deviceTouchEvent.DeltaY);
                    break;
            }
        }

        /// <summary>
        /// Handles encoder event.
        /// </summary>
        /// <param name="deviceEncoderEvent">The device encoder event.</param>
        protected override void OnEncoderEvent(DeviceEncoderEvent deviceEncoderEvent)
        {
            // Scrolling is sent only while FN is not held.
            if (!deviceEncoderEvent.IsFnPressed())
            {
                this.NativeMethods.MouseWheelMove(deviceEncoderEvent.Clicks);
            }
        }

        /// <summary>
        /// Creates a bitmap image of the wheel.
        /// </summary>
        protected override BitmapImage CreateImage() => EmbeddedResources.ReadImage("Zalbevan.Zalbevan2Devices.WheelTools.WheelToolMousePad.png");
    }
}
