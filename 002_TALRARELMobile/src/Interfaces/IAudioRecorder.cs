namespace TALRAREL.Mobile.Interfaces;

using System.ComponentModel;
using Xamarin.Forms;

/// <summary>
/// CurrentPosition, Duration and MaxDuration are plain doubles, and their time unit is whatever the
/// implementation uses.
/// </summary>
public interface IAudioRecorder : INotifyPropertyChanged
{
    /// <summary>
    /// This redeclares the inherited PropertyChanged event, so a single event in an implementation
    /// satisfies both.
    /// </summary>
    event PropertyChangedEventHandler PropertyChanged;

    string AudioString { get; set; }

    string AudioFile { get; set; }

    /// <summary>
    /// Returns the current position of recording
    /// </summary>
    /// <value>The current position of recording.</value>
    double CurrentPosition { get; }

    /// <summary>
    /// The duration of the recorded audio file
    /// </summary>
    double Duration { get; }

    double MaxDuration { get; set; }

    bool IsRecording { get; }

    bool IsPlaying { get; }

    /// <summary>
    /// Return the Tag that was attached on BindingContext
    /// </summary>
    /// <value>The tag.</value>
    string Tag { get; set; }

    void StartRecording();

    void StopRecording();

    void StartPlaying();

    void StopPlaying();

    /// <summary>
    /// Get the duration of an audio file
    /// </summary>
    /// <param name="audioFile">Location of the audio file</param>
    /// <returns>Duration</returns>
    double GetDuration(string audioFile);
}
