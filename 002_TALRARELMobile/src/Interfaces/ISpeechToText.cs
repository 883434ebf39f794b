/*
 * Speech recognition that Starts and Stops listening; results arrive through TextChanged, and
 * IsListening and IsMicrophoneAvailable report its state.
 */
namespace TALRAREL.Mobile.Interfaces;

using System;
using System.ComponentModel;
using Xamarin.Essentials;

public interface ISpeechToText : INotifyPropertyChanged
{
    event EventHandler<EventArgsVoiceRecognition> TextChanged;

    bool IsMicrophoneAvailable { get; }

    bool IsListening { get; }

    void CheckPermission();

    void Start();

    void Stop();
}
