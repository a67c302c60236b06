// Stand-in for Plugin.AudioRecorder: the microphone records what the console screen's `file PATH`
// gave (the sound the phone would hear), copied to a new .wav file as the recorder stores it; the
// recording stops as the silence after it begins. No file given records nothing (a null path).
// AudioPlayer plays a file by printing what the phone's speaker plays.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.AudioRecorder
{
    public class AudioRecorderService
    {
        TaskCompletionSource<string> recording;

        public bool StopRecordingOnSilence { get; set; }
        public TimeSpan AudioSilenceTimeout { get; set; }
        public bool StopRecordingAfterTimeout { get; set; }
        public TimeSpan TotalAudioTimeout { get; set; }
        public bool IsRecording => recording != null && !recording.Task.IsCompleted;
        string filePath;

        /// <summary>Starts recording; the task it gives ends with the recorded file's path when the recording stops.</summary>
        public Task<Task<string>> StartRecording()
        {
            recording = new TaskCompletionSource<string>();
            var source = ConsoleScreen.Screen.TakeNextFile();
            if (source != null && File.Exists(source))
            {
                filePath = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "recordings")).FullName, $"ARS_recording_{DateTime.Now:yyyyMMddHHmmssfff}.wav");
                File.Copy(source, filePath, true);
                Console.WriteLine($"[microphone] recorded {Path.GetFileName(source)}");
                if (StopRecordingOnSilence) recording.TrySetResult(filePath);
            }
            else
            {
                filePath = null;
                recording.TrySetResult(null);
            }
            return Task.FromResult(recording.Task);
        }

        public Task StopRecording()
        {
            recording?.TrySetResult(filePath);
            return Task.CompletedTask;
        }

        public string GetAudioFilePath() => filePath;
    }

    public class AudioPlayer
    {
        public event EventHandler FinishedPlaying;

        public void Play(string pathToAudioFile)
        {
            Console.WriteLine($"[speaker] playing {Path.GetFileName(pathToAudioFile)}");
            FinishedPlaying?.Invoke(this, EventArgs.Empty);
        }

        public void Pause() => Console.WriteLine("[speaker] paused");
    }
}
