// Stand-in for Xamarin.Forms: gesture recognizers. Device side: TapGestureRecognizer.SendTapped, PanGestureRecognizer.SendPan, PinchGestureRecognizer.SendPinch.
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public interface IGestureRecognizer : INotifyPropertyChanged { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create(nameof(NumberOfTapsRequired), typeof(int), typeof(TapGestureRecognizer), 1);
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }
        public event EventHandler Tapped;

        // The user taps `sender` (the view holding this recognizer) NumberOfTapsRequired times: runs Command, then Tapped.
        public void SendTapped(View sender)
        {
            // This stub passes null to CanExecute and Execute, and raises Tapped with
            // EventArgs.Empty. Xamarin.Forms passes the recognizer's CommandParameter, which this
            // stub lacks, to both calls, and raises Tapped with TappedEventArgs carrying that
            // parameter.
            if (Command?.CanExecute(null) == true) Command.Execute(null);
            Tapped?.Invoke(sender, EventArgs.Empty);
        }
    }

    public class PanUpdatedEventArgs : EventArgs
    {
        public PanUpdatedEventArgs(GestureStatus type, double totalx, double totaly) { StatusType = type; TotalX = totalx; TotalY = totaly; }
        public GestureStatus StatusType { get; }
        public double TotalX { get; }
        public double TotalY { get; }
    }

    public class PanGestureRecognizer : GestureRecognizer
    {
        public event EventHandler<PanUpdatedEventArgs> PanUpdated;
        // The user drags the view: Started, Running with the distance so far, Completed.
        public void SendPan(Element sender, GestureStatus status, double totalX, double totalY) => PanUpdated?.Invoke(sender, new PanUpdatedEventArgs(status, totalX, totalY));
    }

    public class PinchGestureUpdatedEventArgs : EventArgs
    {
        public PinchGestureUpdatedEventArgs(GestureStatus status, double scale, Point origin) { Status = status; Scale = scale; ScaleOrigin = origin; }
        public GestureStatus Status { get; }
        public double Scale { get; }
        public Point ScaleOrigin { get; }
    }

    public sealed class PinchGestureRecognizer : GestureRecognizer
    {
        public event EventHandler<PinchGestureUpdatedEventArgs> PinchUpdated;
        // The user pinches the view: Started, Running with the scale step, Completed.
        public void SendPinch(Element sender, GestureStatus status, double scale, Point origin) => PinchUpdated?.Invoke(sender, new PinchGestureUpdatedEventArgs(status, scale, origin));
    }
}
