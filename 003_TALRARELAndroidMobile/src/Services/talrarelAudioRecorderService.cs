// Device side (the microphone and speaker of the phone, driven by the device runner or a test):
//   talrarelAudioRecorderService.MicrophoneSamples : short[] - what the microphone hears from the start of a recording
//                                                     (16-bit mono PCM at 8000 Hz); silence once it runs out.
//   talrarelAudioRecorderService.PlayedFiles       : List<string> - every audio file played through the speaker.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using TALRAREL.Mobile.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(TALRAREL.Mobile.Droid.Services.talrarelAudioRecorderService))]
namespace TALRAREL.Mobile.Droid.Services
{
    /// <summary>
    /// Records the microphone into a WAV file in the app's files folder and plays it back.
    /// </summary>
    public class talrarelAudioRecorderService : IAudioRecorder
    {
        /// <summary>
        /// Sample rate used both in the WAV header and to size the sample buffer: one second is
        /// 8000 samples, or 16000 bytes.
        /// </summary>
        const int SampleRate = 8000;

        /// <summary>
        /// Shared by every instance; StopRecording copies from its start, and samples past its end
        /// stay zero.
        /// </summary>
        public static short[] MicrophoneSamples { get; set; } = new short[0];
        /// <summary>
        /// StartPlaying adds the path each time playback begins; nothing here clears the list.
        /// </summary>
        public static List<string> PlayedFiles { get; } = new List<string>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// One stopwatch times both recording and playback; each start method refuses to begin
        /// while the other is active.
        /// </summary>
        readonly Stopwatch stopwatch = new Stopwatch();
        /// <summary>
        /// StopRecording sets audioString directly, so the AudioString setter does not write a
        /// second copy of the file.
        /// </summary>
        string audioFile, audioString;

        #region Properties
        public string AudioFile
        {
            get { return audioFile; }
            set
            {
                audioFile = value;
                // Duration is read from the WAV header; a path that does not exist gives 0.
                Duration = File.Exists(value) ? GetDuration(value) : 0;
                OnChanged(nameof(AudioFile));
            }
        }

        /// <summary>
        /// The recording as base64; setting it writes it to a new file that becomes <see cref="AudioFile"/>.
        /// </summary>
        public string AudioString
        {
            get { return audioString; }
            set
            {
                audioString = value;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // A new time-named file is written; setting AudioFile then works out Duration
                    // from it. A blank value is stored but leaves AudioFile as it was.
                    string path = NewFileName();
                    File.WriteAllBytes(path, Convert.FromBase64String(value));
                    AudioFile = path;
                }
                OnChanged(nameof(AudioString));
            }
        }

        /// <summary>
        /// Seconds, while MaxDuration is in milliseconds.
        /// </summary>
        public double CurrentPosition { get; private set; }
        public double Duration { get; private set; }
        /// <summary>
        /// Longest recording, in milliseconds.
        /// </summary>
        public double MaxDuration { get; set; } = 120000;
        public bool IsRecording { get; private set; }
        public bool IsPlaying { get; private set; }
        public string Tag { get; set; }
        #endregion

        #region Recording
        public void StartRecording()
        {
            if (IsRecording || IsPlaying)
                return;
            IsRecording = true;
            CurrentPosition = 0;
            stopwatch.Restart();
            OnChanged(nameof(IsRecording));
            // Polls every 100 ms; the timer stops once the callback returns false, which happens
            // after StopRecording clears IsRecording.
            Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
            {
                if (!IsRecording)
                    return false;
                CurrentPosition = stopwatch.Elapsed.TotalSeconds;
                OnChanged(nameof(CurrentPosition));
                // With the default 120000 ms, recording ends at the first tick at or after two
                // minutes.
                if (stopwatch.Elapsed.TotalMilliseconds >= MaxDuration)
                    StopRecording();
                return IsRecording;
            });
        }

        public void StopRecording()
        {
            if (!IsRecording)
                return;
            stopwatch.Stop();
            // Elapsed time is capped at MaxDuration; for 2.5 s the buffer holds 2.5 × 8000 = 20000
            // samples.
            double seconds = Math.Min(stopwatch.Elapsed.TotalMilliseconds, MaxDuration) / 1000;
            short[] samples = new short[(int)(seconds * SampleRate)];
            Array.Copy(MicrophoneSamples, samples, Math.Min(samples.Length, MicrophoneSamples.Length));

            string path = NewFileName();
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                // Writes a 44-byte PCM header: RIFF size 36 + data bytes, fmt chunk of 16, format
                // 1, one channel, rate 8000, byte rate 16000, block align 2, 16 bits, then the
                // data size. For 20000 samples, data is 40000 bytes and the RIFF size is 40036.
                writer.Write("RIFF".ToCharArray()); writer.Write(36 + samples.Length * 2); writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(SampleRate); writer.Write(SampleRate * 2);
                writer.Write((short)2); writer.Write((short)16); writer.Write("data".ToCharArray()); writer.Write(samples.Length * 2);
                foreach (short sample in samples)
                    writer.Write(sample);
            }
            // The flag is cleared only after the file is written, and the timer's next tick then
            // returns false.
            IsRecording = false;
            audioString = Convert.ToBase64String(File.ReadAllBytes(path));
            AudioFile = path;
            CurrentPosition = 0;
            OnChanged(nameof(IsRecording));
        }
        #endregion

        #region Playing
        public void StartPlaying()
        {
            if (IsRecording || IsPlaying || !File.Exists(AudioFile))
                return;
            PlayedFiles.Add(AudioFile);
            IsPlaying = true;
            CurrentPosition = 0;
            stopwatch.Restart();
            OnChanged(nameof(IsPlaying));
            // Progress comes from the stopwatch, capped at Duration.
            Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
            {
                if (!IsPlaying)
                    return false;
                CurrentPosition = Math.Min(stopwatch.Elapsed.TotalSeconds, Duration);
                OnChanged(nameof(CurrentPosition));
                // A Duration of 0 stops playback on the first tick.
                if (CurrentPosition >= Duration)
                    StopPlaying();
                return IsPlaying;
            });
        }

        /// <summary>
        /// CurrentPosition is left where playback stopped.
        /// </summary>
        public void StopPlaying()
        {
            if (!IsPlaying)
                return;
            stopwatch.Stop();
            IsPlaying = false;
            OnChanged(nameof(IsPlaying));
        }

        /// <summary>
        /// Length in seconds of a WAV file (data bytes / bytes per second).
        /// </summary>
        public double GetDuration(string audioFile)
        {
            if (!File.Exists(audioFile))
                return 0;
            using (var reader = new BinaryReader(File.OpenRead(audioFile)))
            {
                if (reader.BaseStream.Length < 44)
                    return 0;
                // Fixed offsets of the 44-byte header that StopRecording writes: byte rate at 28,
                // data size at 40; 40000 / 16000 gives 2.5 s.
                reader.BaseStream.Position = 28;
                int byteRate = reader.ReadInt32();
                reader.BaseStream.Position = 40;
                return byteRate > 0 ? (double)reader.ReadInt32() / byteRate : 0;
            }
        }
        #endregion

        string NewFileName()
        {
            // Time stamp down to milliseconds, so two recordings in the same second get different
            // names.
            return Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "AUD_" + DateTime.Now.ToString("yyyyMMdd_HHmmssfff") + ".wav");
        }

        void OnChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
