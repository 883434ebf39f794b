/*
 * Page holding slide popups keyed by string; ShowPopupAction receives a string, and
 * HidePopupAction takes no argument.
 */
namespace TALRAREL.Mobile.Interfaces;

using System;
using System.Collections.Generic;
using TALRAREL.Mobile.Views;
public interface IPopupContainerPage
{
    Dictionary<string, talrarelSlidePopupView> PopupViews { get; set; }
    Action<string> ShowPopupAction { get; set; }
    Action HidePopupAction { get; set; }
}
