/*
 * Animates a star field that a timer redraws four times a second while the tool runs, with the
 * encoder setting the speed. Each redraw moves every star toward the viewer by the speed, places
 * stars that pass the viewer back at the far depth, and draws each as a circle projected by
 * perspective. OnInit must fill the star array before drawing, because null entries are skipped.
 */
using System;
using System.Timers;

namespace Zalbevan.Devices.Zalbevan2Devices
{
    public class WheelToolStarField : WheelTool
    {
        private class Star
        {
            public Single x { get; set; }
            public Single y { get; set; }
            public Single z { get; set; }

            public Star(Single x, Single y, Single z)
            {
                this.x = x;
                this.y = y;
                this.z = z;
            }
        }

        private readonly Timer _timer;

        private readonly Random _random = new Random();
        /// <summary>
        /// The star array has a fixed size of 250.
        /// </summary>
        private readonly Star[] _stars = new Star[250];
        private const Int32 maxXY = 1000;
        private const Int32 maxZ = 2000;
        private Int32 _speed = 25;

        public WheelToolStarField() : base("Start Field", "Tools")
        {
            // The Elapsed handler runs on a thread-pool thread, so Draw is called off the caller's
            // thread every 250 ms.
            this._timer = new Timer(250);
            this._timer.Elapsed += ((s, e) => this.Draw());
        }

        protected override void OnInit()
        {
            for (var i = 0; i < this._stars.Length; i++)
            {
                // Random.Next excludes its upper bound, so x and y fall in -1000..999 and z in
                // 0..1999.
                this._stars[i] = new Star(this._random.Next(-maxXY, maxXY), this._random.Next(-maxXY, maxXY), this._random.Next(0, maxZ));
            }
        }

        protected override void OnStart() => this._timer.Start();

        protected override void OnStop() => this._timer.Stop();

        protected override void OnEncoderEvent(DeviceEncoderEvent deviceEncoderEvent)
        {
            // Speed is kept within 1..50 depth units per frame.
            this._speed += deviceEncoderEvent.Clicks;
            this._speed = Math.Min(this._speed, 50);
            this._speed = Math.Max(this._speed, 1);
        }

        protected override BitmapImage CreateImage()
        {
            using (var bitmapBuilder = this.CreateBitmapBuilder())
            {
                void UpdateStar(Star star, Int32 speed)
                {
                    // A star whose depth drops below 1 gets new random x and y and goes back to
                    // depth 1999.
                    star.z -= speed;
                    if (star.z < 1)
                    {
                        star.x = this._random.Next(-maxXY, maxXY);
                        star.y = this._random.Next(-maxXY, maxXY);
                        star.z = maxZ - 1;
                    }
                }

                void DrawStar(Star star)
                {
                    // Perspective projection divides by depth. For example, x = 500 at z = 1000
                    // gives an offset of 50 pixels, and a scale of (2000 - 1000) / 10000 = 0.1
                    // shrinks the radius-20 circle to 2, so nearer stars appear larger and farther
                    // from the center.
                    var a = 100 * star.x / star.z;
                    var b = 100 * star.y / star.z;
                    var s = (maxZ - star.z) / 10000;

                    // Resets the transform first, so each star, the first one too, starts from the
                    // same origin.
                    bitmapBuilder.ResetMatrix();
                    bitmapBuilder.Translate(120, 120);
                    bitmapBuilder.Translate(a, b);
                    bitmapBuilder.Scale(s, s);
                    bitmapBuilder.FillCircle(0, 0, 20, BitmapColor.White);
                }

                bitmapBuilder.TranslateToCenter();
                bitmapBuilder.Clear(BitmapColor.Black);

                for (var i = 0; i < this._stars.Length; i++)
                {
                    var star = this._stars[i];
                    if (star != null)
                    {
                        UpdateStar(star, this._speed);
                        DrawStar(star);
                    }
                }

                return bitmapBuilder.ToImage();
            }
        }
    }
}
