/*
 * Turns a native MIDI result code into a pass or fail flag and logs any failure with readable
 * text. CheckResult returns true for MMSYSERR_NOERROR. For any other code it looks up the message,
 * traces an error and returns false. Text lookup never throws out of here; lookup failures become
 * the message itself.
 */
namespace Zalbevan.Midi
{
    using System;
    using System.Text;

    public class MidiError
    {
        public static Boolean CheckResult(String midiFunctionName, UInt32 midiErrorCode)
        {
            if (midiErrorCode == MidiNativeMethods.MMSYSERR_NOERROR)
            {
                return true;
            }

            var errorMessage = GetErrorMessage(midiFunctionName, midiErrorCode);

            Tracer.Error($"MIDI function '{midiFunctionName}' failed with error {midiErrorCode}: '{errorMessage}'");
            return false;
        }

        private static String GetErrorMessage(String midiFunctionName, UInt32 midiErrorCode)
        {
            try
            {
                // A case-insensitive "midiIn" prefix selects the input text lookup; every other
                // name uses the output lookup.
                var isInput = midiFunctionName.StartsWithNoCase("midiIn");

                var textBuffer = new StringBuilder(256);
                var result = isInput
                    ? MidiNativeMethods.midiInGetErrorText(midiErrorCode, textBuffer, textBuffer.Capacity)
                    : MidiNativeMethods.midiOutGetErrorText(midiErrorCode, textBuffer, textBuffer.Capacity);

                // If the lookup fails, its own result code is reported in place of the text.
                return result == MidiNativeMethods.MMSYSERR_NOERROR ? textBuffer.ToString() : $"Error {result} getting MIDI error message";
            }
            catch (Exception ex)
            {
                // The exception is folded into the returned text, so CheckResult still returns
                // false rather than throwing.
                Tracer.Warning(ex, "Cannot get MIDI error message");
                return "Exception getting MIDI error message: '" + ex.Message + "'";
            }
        }
    }
}
