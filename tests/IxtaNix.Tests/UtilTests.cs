using System;
using System.IO;
using Xunit;

namespace IxtaNix.Tests
{
    public class UtilTests
    {
        /// <summary>
        /// The result is the text inside the outer parentheses, with nested ones kept. A name
        /// without parentheses is only trimmed.
        /// </summary>
        [Theory]
        [InlineData("Speakers (USB Headset)", "USB Headset")]
        [InlineData("Speakers (Realtek(R) Audio)", "Realtek(R) Audio")]
        [InlineData(" Line In ", "Line In")]
        public void FreindlyNameIsTheDevicePart(string name, string expected)
        {
            Assert.Equal(expected, Util.GetFreindlyName(name));
        }

        [Fact]
        public void AudioControlPathComesFromThePreference()
        {
            ContentFiles.Settings("en-US", "AUD");
            string program = ContentFiles.Write("AUD/control.exe", "");
            // The preference path is expanded from %IXTANIX_AUDIO%.
            Environment.SetEnvironmentVariable("IXTANIX_AUDIO", Path.GetDirectoryName(program));
            ContentFiles.Write("AUD/AudioControl.resjson", "{\"path\": \"%IXTANIX_AUDIO%/control.exe\", \"name\": \"Audio Control\"}");

            Assert.Equal(program, Util.GetAudioControlPath());
            Assert.Equal("Audio Control", Util.AudioControlName);

            // A path to a file that doesn't exist gives an empty string.
            ContentFiles.Write("AUD/AudioControl.resjson", "{\"path\": \"%IXTANIX_AUDIO%/missing.exe\"}");
            Assert.Equal(string.Empty, Util.GetAudioControlPath());
        }
    }
}
