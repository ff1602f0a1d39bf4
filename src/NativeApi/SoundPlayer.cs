/*
 * Plays one sound at a time through NAudio: a Load overload opens a file or stream as a WaveStream
 * and binds it to one WaveOutEvent output, and Play, Pause, Resume and Stop then drive that output
 * after checking its current state. The output's stopped callback counts down _numberOfLoops, so
 * it either rewinds and restarts the stream or raises PlaybackStopped carrying Tag. A successful
 * Load must come before Play, and Play starts only from the stopped state.
 */
using System;
using NAudio.Wave;
using System.IO;

namespace Zalbevan
{
	public class SoundPlayer : INativeSoundPlayer, IDisposable
	{
		public event EventHandler<NativeSoundPlayerStoppedEventArgs> PlaybackStopped;

		/// <summary>
		/// Single output device reused across loads; its stopped event is subscribed once in the
		/// constructor, so each Load only re-initialises it.
		/// </summary>
		private readonly WaveOutEvent _waveOutEvent = new WaveOutEvent();
		/// <summary>
		/// Current decoded source, replaced by each Load; it is null before the first load and
		/// after Dispose, which GetPlaybackState reports as NotLoaded.
		/// </summary>
		private WaveStream _waveStream;
		/// <summary>
		/// Remaining passes: a positive value counts down once per finished pass, zero means the
		/// next stop raises PlaybackStopped, and a negative value loops until Stop resets it.
		/// </summary>
		private int _numberOfLoops;
        /// <summary>
        /// Device id meaning no particular device; it maps to index -1, the default output.
        /// </summary>
        private static readonly string DefaultDevice = "-1";

		/// <summary>
		/// Caller value handed back in every NativeSoundPlayerStoppedEventArgs so that listeners
		/// can tell players apart.
		/// </summary>
		public object Tag { get; set; }
		
		public SoundPlayer()
		{
			_waveOutEvent.PlaybackStopped += this.OnPlaybackStopped;
		}

		public bool Load(String filePath)
        {
            return this.Load(filePath, DefaultDevice);
        }

		/// <summary>
		/// MediaFoundationReader decodes the file, and any exception from opening it or from Init
		/// is logged and reported as false.
		/// </summary>
		public bool Load(String filePath, String outputDevice)
		{
			try
			{
                Tracer.Trace("Attempting to load Sound Player with path '" + filePath + "', outputDevice '" + outputDevice + "'");
                if (!TryGetIndexFromDeviceId(outputDevice, out var deviceIndex))
                {
                    Tracer.Warning("Failed to Load Sound Player");
                    return false;
                }

                if (this._waveStream != null)
                {
					 this._waveStream.Dispose();
				}
				// Replaces any previous stream, which was disposed above, as Load(Stream) does.
				this._waveStream = new MediaFoundationReader(filePath);
                // The device number is set before Init, which opens the output on that device.
                _waveOutEvent.DeviceNumber = deviceIndex;
                _waveOutEvent.Init(this._waveStream);
				
			}
			catch (Exception ex)
			{
				Tracer.Error(ex, "Cannot load sound file");
				return false;
			}
			return true;
		}

        /// <summary>
        /// Maps a device product name to its waveOut index by a linear search over
        /// WaveOut.DeviceCount. For example, with devices 'Speakers' (0) and 'Headset' (1),
        /// 'Headset' yields 1. The default id and an unmatched name both leave -1 and still return
        /// true, so Load goes ahead on the default device.
        /// </summary>
        private bool TryGetIndexFromDeviceId(string deviceId, out int index)
        {
            index = -1;
            if (deviceId == DefaultDevice)
            {
                return true;
            }

            int numberOfWaveOutDevices = WaveOut.DeviceCount;

            for (int i = 0; i < numberOfWaveOutDevices; ++i)
            {
                if (WaveOut.GetCapabilities(i).ProductName != deviceId)
                {
                    continue;
                }
                index = i;
                return true;
            }
            Tracer.Warning("Could find matching NAudio device for '" + deviceId + "', will use Default Device instead.");
            return true;
        }

		/// <summary>
		/// Picks the reader from the declared format, not from the bytes. The caller's stream stays
		/// in use by that reader for as long as this load is current.
		/// </summary>
		public bool Load(Stream stream, NativeSoundPlayerFileFormat fileFormat)
		{
			try
			{
				Tracer.Trace(String.Format("Loading sound file '{0}'", fileFormat));
				this._waveStream?.Dispose();
				switch (fileFormat)
				{
					case NativeSoundPlayerFileFormat.Wave:
						this._waveStream = new WaveFileReader(stream);
						// WAV encodings other than PCM or IEEE float are converted to PCM and then
						// wrapped in BlockAlignReductionStream, so Position can be set freely, as
						// Play and the loop restart do.
						if ((this._waveStream.WaveFormat.Encoding != WaveFormatEncoding.Pcm) &&
							(this._waveStream.WaveFormat.Encoding != WaveFormatEncoding.IeeeFloat))
						{
							this._waveStream = WaveFormatConversionStream.CreatePcmStream(this._waveStream);
							this._waveStream = new BlockAlignReductionStream(this._waveStream);
						}
						break;

					case NativeSoundPlayerFileFormat.Mpeg3:
						this._waveStream = new Mp3FileReader(stream);
						break;

					case NativeSoundPlayerFileFormat.Aiff:
						this._waveStream = new AiffFileReader(stream);
						break;

					// A format with no reader here is rejected before Init is called.
					default:
						Tracer.Trace("Unsupported file format");
						return false;
				}
				this._waveOutEvent.Init(this._waveStream);
			}
			catch (Exception ex)
			{
				Tracer.Error(ex, "Cannot load sound stream");
				return false;
			}
			return true;
		}

		/// <summary>
		/// A null stream reports NotLoaded without asking the device; otherwise each NAudio state
		/// maps to its counterpart, and any other value is reported as Unknown.
		/// </summary>
		public NativeSoundPlayerPlaybackState GetPlaybackState()
		{
			try
			{
				if (this._waveStream == null)
				{
					return NativeSoundPlayerPlaybackState.NotLoaded;
				}

				var state = this._waveOutEvent.PlaybackState;
				switch (state)
				{
					case PlaybackState.Playing:
						return NativeSoundPlayerPlaybackState.Playing;

					case PlaybackState.Paused:
						return NativeSoundPlayerPlaybackState.Paused;

					case PlaybackState.Stopped:
						return NativeSoundPlayerPlaybackState.Stopped;

					default:
						Tracer.Warning(String.Format("Unknown playback state '{0}'", state));
						return NativeSoundPlayerPlaybackState.Unknown;
				}
			}
			catch (Exception ex)
			{
				Tracer.Error(ex, "Cannot get playback state");
				return NativeSoundPlayerPlaybackState.Unknown;
			}
		}

		/// <summary>
		/// Accepts 0.0 to 1.0 inclusive; an out-of-range value is logged and returns false, and the
		/// previous volume is kept.
		/// </summary>
		private bool SetVolume(float volume)
		{
			try
			{
				if (volume < 0 || volume > 1)
				{
					throw new ArgumentOutOfRangeException("volume", "Volume should in range 0.0-1.0");
				}
				this._waveOutEvent.Volume = volume;
			}
			catch (Exception ex)
			{
				Tracer.Error(ex, "Cannot set sound volume");
				return false;
			}
			return true;
		}

		public bool Play()
		{
			return this.Play(1, 1, null);
		}

		public bool Play(float volume, String outputDevice)
		{
			return this.Play(1, volume, outputDevice);
		}

		public bool PlayLooping()
		{
			return this.Play(-1, 1, null);
		}

		public bool PlayLooping(float volume, String outputDevice)
		{
			return this.Play(-1, volume, outputDevice);
		}

		public bool Play(int numberOfLoops)
		{
			return this.Play(numberOfLoops, 1, null);
		}

		/// <summary>
		/// Starts only from Stopped and rewinds to position 0 each time. numberOfLoops of 1 or 0
		/// plays once, 3 plays three passes, and -1 repeats until Stop. A volume outside 0-1 keeps
		/// the old volume, but playback still starts.
		/// </summary>
		public bool Play(int numberOfLoops, float volume, String outputDevice)
		{
			try
			{
				if (!this.EnsurePlaybackState(PlaybackState.Stopped))
				{
					return false;
				}

				this._numberOfLoops = numberOfLoops;
				this.SetVolume(volume);
				this._waveStream.Position = 0;
				this._waveOutEvent.Play();
			}
			catch (Exception ex)
			{
				Tracer.Error(ex, "Cannot start playback");
				return false;
			}
			return true;
		}

		public bool Pause()
		{
			try
			{
				if (!this.EnsurePlaybackState(PlaybackState.Playing))
				{
                    Tracer.Warning("Sound player is not playing");
					return false;
				}
				this._waveOutEvent.Pause();
			}
			catch (Exception ex)
			{
				Tracer.Error(ex, "Cannot pause playback");
				return false;
			}
			return true;
		}

		public bool Resume()
		{
			try
			{
				if (!this.EnsurePlaybackState(PlaybackState.Paused))
				{
                    Tracer.Warning("Sound player is not paused");
                    return false;
				}
				this._waveOutEvent.Play();
			}
			catch (Exception ex)
			{
				Tracer.Error(ex, "Cannot resume playback");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Clears the loop count before stopping, so the stopped callback raises PlaybackStopped
		/// instead of restarting, then rewinds for the next Play.
		/// </summary>
		public bool Stop()
		{
			try
			{
				// Allowed from Playing or Paused; from Stopped there is nothing to end, so it
				// returns false.
				if (!this.EnsurePlaybackState(PlaybackState.Playing) && !this.EnsurePlaybackState(PlaybackState.Paused))
				{
                    Tracer.Warning("Sound player is not playing");
                    return false;
				}
				this._numberOfLoops = 0;
				this._waveOutEvent.Stop();
				this._waveStream.Position = 0;
			}
			catch (Exception ex)
			{
				Tracer.Error(ex, "Cannot stop playback");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Runs whenever output ends: at the natural end of the stream, after Stop, or on a device
		/// error. With _numberOfLoops at 2, the first end drops it to 1 and replays, and the second
		/// drops it to 0 and raises PlaybackStopped.
		/// </summary>
		private void OnPlaybackStopped(Object sender, StoppedEventArgs e)
		{
			try
			{
				// A device error ends all looping and raises PlaybackStopped carrying the
				// exception instead of null.
				if (e.Exception != null)
				{
					this._numberOfLoops = 0;
					Tracer.Error(e.Exception, "Cannot play sound");
					var errorHandler = this.PlaybackStopped;
					if (errorHandler != null)
					{
						Helpers.BeginInvoke(errorHandler, this, new NativeSoundPlayerStoppedEventArgs(this.Tag, e.Exception));
					}
					return;
				}

				if (this._numberOfLoops > 0)
				{
					this._numberOfLoops--;
				}
				// A negative count is never decremented and is not zero, so it always takes the
				// restart branch.
				if (this._numberOfLoops == 0)
				{
					var handler = this.PlaybackStopped;
					if (handler != null)
					{
						Helpers.BeginInvoke(handler, this, new NativeSoundPlayerStoppedEventArgs(this.Tag, null));
					}
				}
				else
				{
					this._waveStream.Position = 0;
					this._waveOutEvent.Play();
				}
			}
			catch (Exception ex)
			{
				Tracer.Error(ex, "Cannot loop playback");
			}
		}

		/// <summary>
		/// Checks the device's live state, not the stream, and logs a warning on a mismatch.
		/// </summary>
		private bool EnsurePlaybackState(PlaybackState playbackState)
		{
			if (this._waveOutEvent.PlaybackState != playbackState)
			{
				Tracer.Warning(String.Format("Sound player is not '{0}'", playbackState));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Disposes the stream first and then the output device, logging exceptions instead of
		/// throwing them.
		/// </summary>
		public void Dispose()
		{
			try
			{
				if (this._waveStream != null)
				{
					this._waveStream.Dispose();
					this._waveStream = null;
				}
				this._waveOutEvent.Dispose();
			}
			catch (Exception ex)
			{
				Tracer.Error(ex, "Cannot dispose sound player");
			}
		}
	}
}
