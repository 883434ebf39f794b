/*
 * Page hosting a talrarelSlideMenuView, with actions that show and hide it.
 */
namespace TALRAREL.Mobile.Interfaces;

using System;

using TALRAREL.Mobile.Views;

public interface IMenuContainerPage
{
    talrarelSlideMenuView SlideMenu { get; set; }
    Action ShowMenuAction { get; set; }
    Action HideMenuAction { get; set; }
}
