/*
 * Moves a slide menu by dragging. DragBegin, DragMoving and DragFinished take pointer coordinates,
 * while RequestLayout and NeedShowBackgroundView pass layout and background changes back.
 */
namespace TALRAREL.Mobile.Interfaces;

using System;

using TALRAREL.Mobile.Views;

internal interface IDragGesture
{
    void DragBegin(double x, double y);
    void DragMoving(double x, double y);
    void DragFinished();

    Action<double, double, double, double, double> RequestLayout { get; set; }

    // layout
    void LayoutShowStatus();
    void LayoutHideStatus();
    Rect GetShowPosition();
    Rect GetHidePosition();

    void UpdateLayoutSize(talrarelSlideMenuView view);

    Action<bool, double> NeedShowBackgroundView { get; set; }
}

/// <summary>
/// Edge coordinates returned by GetShowPosition and GetHidePosition.
/// </summary>
internal struct Rect
{
    public double left;
    public double top;
    public double right;
    public double bottom;
}
