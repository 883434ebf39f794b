/*
 * Builds an abstract chat-style voice assistant page: a vertically scrolling history of question
 * cards sits above a round microphone tile. Text recognized by talrarelSpeechToText is echoed as a
 * bubble inside the current card and then passed to talrarelVoiceAssist through SetInput. The
 * session answers with events that append new cards (action lists, object choices, custom input
 * prompts) and restart listening. The shared field currentCard decides where the next spoken reply
 * lands, so every handler that appends a card also reassigns it. Derived pages hook in through
 * OnSessionEnd, OnInputCompleted and OnPromptGetCustomInput.
 */
using System;

using Xamarin.Forms;
using static TALRAREL.Mobile.Utils.Util;
using TALRAREL.Mobile.Controls;
using static TALRAREL.Mobile.Utils.Shapes;
using static TALRAREL.Mobile.Utils.IconSet;
using static TALRAREL.Mobile.Utils.LabelTypes;
using System.ComponentModel;
using TALRAREL.Mobile.Utils;
using System.Net.Http;
using ZXing.Net.Mobile.Forms;
using Plugin.Fingerprint;
using TALRAREL.Mobile.Interfaces;
using System.Linq;

namespace TALRAREL.Mobile.Views
{
    public abstract class talrarelAssistant : talrarelBaseContentPage, INotifyPropertyChanged
    {
        talrarelIconTile           mic;
        talrarelAnimations         animations;
        
        /// <summary>
        /// Card that receives the bubble for the next recognized phrase; replaced each time a
        /// prompt card is appended, so replies appear under the question they answer.
        /// </summary>
        talrarelStackLayout        currentCard;
        ScrollView            ActionContentScroll;
        /// <summary>
        /// Holds the whole conversation history in order; every prompt card and divider is appended
        /// here and never removed by this class.
        /// </summary>
        public talrarelStackLayout ActionContentStack;
        talrarelStackLayout        MainContentStack;

        talrarelSpeechToText       speak;

        /// <summary>
        /// Session that receives spoken or tapped input; the prompt handlers overwrite it with the
        /// event sender, so input goes to whichever session asked last.
        /// </summary>
        talrarelVoiceAssist        vSession;

        public talrarelAssistant() : base(0, "", "")
        {
            mic = new talrarelIconTile()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            animations = new talrarelAnimations();

            ActionContentScroll = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = ScrollOrientation.Vertical
            };

            ActionContentStack = new talrarelStackLayout();

            MainContentStack = new talrarelStackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            speak = new talrarelSpeechToText();
            {
                speak.PropertyChanged += Speak_PropertyChanged;
                speak.TextChanged += Speak_TextChanged;
                speak.ListeningStopped += Speak_ListeningStopped;

                mic.IconSize = 30;

                mic.TileIcon = md_Mic;
                mic.IconColor = Color.Blue;
                mic.TextPosition = talrarelIconTile.TextPositions.InsideBelowIcon;

                // Border thickness is 1 on iOS and 5 on every other platform.
                mic.BorderThickness = Device.RuntimePlatform == "iOS" ? 1 : 5;
                mic.BorderColor = Color.Navy;
                mic.BackgroundColor = Color.Transparent;
                mic.TileShape = Shapes.Circle;

                mic.AccessibilityID = "acc_id_icontile_mic";

                // A tap only has an effect while the microphone is available, because
                // ToggleListening checks that first.
                mic.TileClicked += (a, c) => ToggleListening();

                // The scroll view is added before the mic stack, so the history sits above the
                // microphone and the mic stays pinned at the bottom.
                MainContentStack.Children.Add(ActionContentScroll);

                ActionContentStack.VerticalOptions = LayoutOptions.Start;
                ActionContentScroll.Content = ActionContentStack;

                // Remembers the iOS scroll target between SizeChanged calls. It starts at -1 so
                // that the first comparison with a ScrollY of 0 always takes the current position.
                double dScrollToY = -1;

                // Each time a card is appended, the stack grows and this handler scrolls the
                // newest content into view. Android scrolls straight to the full stack height; iOS
                // tracks a running offset instead.
                ActionContentStack.SizeChanged += (a, c) =>
                {
                    if (Device.RuntimePlatform == "Android")
                    {
                        ActionContentScroll.ScrollToAsync(0, ActionContentStack.Height, true);
                    }
                    else if (Device.RuntimePlatform == "iOS")
                    {
                        var LastView = ActionContentStack.Children.LastOrDefault();

                        // Not scrolled down yet. Don't need to scroll down. Just capture the scroll position to keep it in bounds.
                        if (dScrollToY < ActionContentScroll.ScrollY)
                        {
                            dScrollToY = ActionContentScroll.ScrollY;
                        }
                        else if (LastView != null && dScrollToY > 0)
                        {
                            dScrollToY += LastView.Height + ActionContentStack.Spacing;
                        }

                        if (LastView != null)
                        {
                            ActionContentScroll.ScrollToAsync(0, dScrollToY + LastView.Height + ActionContentStack.Spacing, true);
                        }
                    }
                };
            }

            // Seeds the first prompt, "What do you want to do?", with the smaller top padding, and
            // starts listening before the mic tile is even added to the layout.
            ReadyForAction(false);

            var MicStack = new talrarelStackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };

            MainContentStack.Children.Add(MicStack);
            MicStack.Children.Add(mic);
            Content = MainContentStack;

            vSession = new talrarelVoiceAssist() 
            { 
                isAssistant = true
            };

            // The session drives the conversation through these five events; each handler below
            // turns one event into UI or forwards it to an overridable method.
            vSession.PromptUserWithActions += VSession_PromptUserWithActions;
            vSession.PromptUserForInput += VSession_PromptUserForInput;
            vSession.SessionEnd += VSession_SessionEnd;
            vSession.GetCustomInput += VSession_GetCustomInput;
            vSession.OnInputCompleted += VSession_OnInputCompleted;
        }

        /// <summary>
        /// Keeps the mic tile in step with the speech engine. When the microphone becomes
        /// available, listening starts. When it is unavailable, the tile is greyed, turned red and
        /// disabled, and the true branch does not re-enable it or restore its colors. IsListening
        /// changes are mirrored through StartListening and StopListening, which only call Start or
        /// Stop when the engine's state differs.
        /// </summary>
        void Speak_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsMicrophoneAvailable")
            {
                if (speak.IsMicrophoneAvailable)
                {
                    StartListening();
                }
                else
                {
                    mic.TileIcon = md_Mic_Off;
                    mic.IconColor = Color.Gray;
                    mic.BackgroundColor = Color.Red;

                    mic.IsEnabled = false;
                }
            }
            else if (e.PropertyName == "IsListening")
            {
                if (speak.IsListening)
                {
                    StartListening();
                }
                else
                {
                    StopListening();
                }
            }
        }

        private void VSession_OnInputCompleted(object sender, EventArgs e)
        {
            // The cast throws InvalidCastException if the sender is not a talrarelVoiceAssist.
            OnInputCompleted((talrarelVoiceAssist)sender);
        }

        protected virtual void OnInputCompleted(talrarelVoiceAssist va)
        {
            
        }

        private void VSession_GetCustomInput(object sender, EventArgs e)
        {
            OnPromptGetCustomInput((talrarelVoiceAssist)sender);
        }

        protected virtual void OnPromptGetCustomInput(talrarelVoiceAssist va)
        {
            // Looks up the action data whose Sequence equals the session's CurrentSequence and
            // shows its Question. If no entry matches, FirstOrDefault returns null and reading
            // Question throws.
            currentCard = GetQuestionCard(va.AllActionDataCollection.Where(x => x.Sequence == (va.CurrentSequence)).FirstOrDefault().Question);

            ActionContentStack.Children.Add(currentCard);
        }
        
        protected virtual void OnSessionEnd(Object sender, talrarelVoiceAssist.SessionEventArgs e)
        {
            //Implement this in the derived forms
        }

        private void VSession_SessionEnd(object sender, talrarelVoiceAssist.SessionEventArgs e)
        {
            // Only a completed session is handed to the derived page. Every other state, including
            // unknown ones, appends a fresh "next?" prompt and restarts listening. Only an
            // unrecognized request also shows an error toast.
            switch (e.SessionState)
            {
                case talrarelVoiceAssist.SessionStates.SessionCompleted:
                    OnSessionEnd(sender, e);
                    break;

                case talrarelVoiceAssist.SessionStates.RequestNotRecognized:
                    DisplayToast("Command not recognized", ToastType.Error, "Voice Assistant");
                    ReadyForAction();
                    break;

                case talrarelVoiceAssist.SessionStates.UserEnded:
                    ReadyForAction();
                    break;

                case talrarelVoiceAssist.SessionStates.Error:
                    ReadyForAction();
                    break;

                default:
                    ReadyForAction();
                    break;
            }
        }

        public void ReadyForAction(bool isNextAction = true)
        {
            currentCard = GetQuestionCard("What do you want to do" + (isNextAction ? " next?" : "?"));
            currentCard.Padding = GetThickness("10." + (isNextAction ? "50" : "10") + ".10.10");

            ActionContentStack.Children.Add(currentCard);
            ActionContentStack.Children.Add(new talrarelBoxView() { DisplayType = talrarelBoxView.DisplayTypes.HorizontalDivider });

            StartListening();
        }

        /// <summary>
        /// Resets the mic icon and animation when the engine stops on its own; speak.Stop is
        /// skipped because IsListening is already false.
        /// </summary>
        private void Speak_ListeningStopped(object sender, EventArgs e)
        {
            StopListening();
        }

        private void ToggleListening()
        {
            if (speak.IsMicrophoneAvailable)
            {
                if (speak.IsListening)
                {
                    StopListening();
                }
                else
                {
                    StartListening();
                }
            }
        }

        /// <summary>
        /// Restores the idle icon and stops the spin; calling the engine's Stop only while it is
        /// listening keeps repeated calls harmless.
        /// </summary>
        private void StopListening()
        {
            mic.TileIcon = md_Mic;
            animations.CancelRotation(mic);

            if (speak.IsListening)
            {
                speak.Stop();
            }
        }

        /// <summary>
        /// Shows the busy icon and starts the spin on every call, but starts the engine only if it
        /// is not already listening.
        /// </summary>
        private void StartListening()
        {
            mic.TileIcon = md_Blur_On;
            animations.RotateContinously(mic, Easing.Linear, 1000);

            if (!speak.IsListening)
            {
                speak.Start();
            }
        }

        /// <summary>
        /// Appends the recognized phrase as a right-aligned bubble in currentCard, then hands it to
        /// the session. The bubble is added first because SetInput may raise prompt events that
        /// replace currentCard; the reply therefore stays under the question it answers.
        /// </summary>
        void Speak_TextChanged(object sender, Interfaces.EventArgsVoiceRecognition e)
        {
            var TextStack = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End
            };

            var textLabel = new talrarelLabel()
            {
                LabelType = ItemSubTitle,
                Text = e.Text
            };

             // The small mic glyph takes the label's font size and text color, so it matches the
             // bubble's text.
             var micIcon = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                Icon = md_Mic,
                IconSize = textLabel.FontSize,
                IconBackgroundColor = Color.Transparent,
                IconColor = textLabel.TextColor,
                
                VerticalOptions = LayoutOptions.Center
            };

            var frame = new talrarelFrame
            {
                Content = textLabel,

                BorderThickness = 2,
                BorderColor = Color.Blue,
                CornerRadius = Device.RuntimePlatform == "iOS" ? 20 : 50,

                Padding = 10
            };

            TextStack.Children.Add(micIcon);
            TextStack.Children.Add(frame);

            currentCard.Children.Add(TextStack);

            vSession.SetInput(e.Text);
        }

        /// <summary>
        /// Returns an outer padded stack rather than the row itself, so callers can append answers,
        /// object lists or action tiles below the assistant icon and question text. The icon is
        /// drawn 5 units larger than the label's font.
        /// </summary>
        public talrarelStackLayout GetQuestionCard(string sQuestion)
        {
            var CardStack = new talrarelStackLayout()
            {
                Padding = GetThickness("10.30.10.10")
            };

            var QuestionCard = new talrarelStackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,

                Spacing = 5,
                Orientation = StackOrientation.Horizontal,
            };

            var textLabel = new talrarelLabel()
            {
                LabelType = ItemTitle,
                Text = sQuestion
            };

            var micIcon = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                Icon = talrarel_Assistant3,
                IconSize = textLabel.FontSize + 5,
                IconBackgroundColor = Color.Transparent,
                IconColor = Color.Navy,
                IconShape = Shapes.Circle,
                IconPadding = 2,
                VerticalOptions = LayoutOptions.Center
            };

            var frame = new talrarelFrame
            {
                Content = textLabel,

                BorderThickness = 2,
                BorderColor = Color.Gray,
                CornerRadius = Device.RuntimePlatform == "iOS" ? 20 : 50,

                Padding = 5
            };

            QuestionCard.Children.Add(micIcon);
            QuestionCard.Children.Add(frame);
            CardStack.Children.Add(QuestionCard);

            return CardStack;
        }

        private void VSession_PromptUserForInput(object sender, talrarelVoiceAssist.DataCollectionEventArgs e)
        {
            // The first four characters of ExpectedAnswer, uppercased, select the kind of answer.
            // A value shorter than four characters makes Substring throw. Only "OBJ:" gets extra
            // UI; any other prefix shows just the question.
            var expectedAnswer = e.ActionData.ExpectedAnswer.ToUpper().Substring(0, 4);
            var UIStack = GetQuestionCard(e.ActionData.Question);

            switch (expectedAnswer)
            {
                case "OBJ:":

                    // With no matching objects, the card shows only the question and the user
                    // answers by voice.
                    if (e.Objects.Count > 0)
                    {

                        var labelwait = new talrarelLabel() {
                            LabelType = ItemSubTitle,
                            Text = e.Objects.Count.ToString() + " entries found for the " + e.ActionData.ExpectedAnswer.Replace("OBJ:", "") + " you mentioned. Please select one."
                        };

                        UIStack.Children.Add(labelwait);
                    
                        var scanResultsStack = new talrarelStackLayout()
                        {
                            Orientation = StackOrientation.Horizontal,
                            VerticalOptions = LayoutOptions.FillAndExpand
                        };

                        var scrollResultsList = new ScrollView()
                        {
                            Orientation = ScrollOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Content = scanResultsStack
                        };

                        UIStack.Children.Add(scrollResultsList);

                        // Each object becomes one card in a horizontally scrolling row: the
                        // description, followed by each of the two parent strings that is not
                        // blank.
                        foreach (var item in e.Objects)
                        {
                            var resultStack = new talrarelStackLayout()
                            {
                                VerticalOptions = LayoutOptions.FillAndExpand
                            };

                            var scanResultStack = new talrarelStackLayout()
                            {
                                Spacing = 0,
                                VerticalOptions = LayoutOptions.FillAndExpand
                            };

                            var objName = new talrarelLabel()
                            {
                                LabelType = SectionTitle,
                                Text = item.Description.ToString()
                            };

                            scanResultStack.Children.Add(objName);

                            if (!string.IsNullOrWhiteSpace(item.ParentValueString1))
                            {
                                var objAddres = new talrarelLabel()
                                {
                                    LabelType = SectionSubTitle,
                                    Text = item.ParentValueString1.ToString()
                                };

                                scanResultStack.Children.Add(objAddres);
                            }

                            if (!string.IsNullOrWhiteSpace(item.ParentValueString2))
                            {
                                var objAddres2 = new talrarelLabel()
                                {
                                    LabelType = SectionSubTitle,
                                    Text = item.ParentValueString2.ToString()
                                };

                                scanResultStack.Children.Add(objAddres2);
                            }


                            var cardResult = new talrarelCardView()
                            {
                                IsExpandToggleVisible = false
                            };

                            cardResult.PrimaryContent = scanResultStack;

                            resultStack.Children.Add(cardResult);

                            // Tapping a card sends its description together with item.hMy to the
                            // session that raised this prompt. Since C# 5, the foreach variable is
                            // fresh in each iteration, so every card sends its own item.
                            cardResult.PrimaryAreaClicked += (a, c) =>
                            {
                                ((talrarelVoiceAssist)sender).SetInput(objName.Text, item.hMy);
                            };

                            scanResultsStack.Children.Add(resultStack);
                        }
                    }
                    break;
            }

            // The card is appended without a divider, becomes the target for the spoken reply, and
            // listening restarts for the answer.
            ActionContentStack.Children.Add(UIStack);

            currentCard = UIStack;
            vSession = (talrarelVoiceAssist)sender;
            StartListening();
        }
        
        private void VSession_PromptUserWithActions(object sender, talrarelVoiceAssist.PromptUserActionsEventArgs e)
        {
            var labelCorrect = new talrarelLabel()
            {
                LabelType = ItemTitle,
                Text = e.HeadingDescription
            };

            var UIStack = GetQuestionCard(e.HeadingDescription);

            // ShowHorizontalList decides the layout. A horizontal list scrolls sideways and puts
            // each tile's text to the right of its icon. A vertical list stacks the tiles and puts
            // the text below the icon.
            var layStackActions = new talrarelStackLayout() {
                Orientation = e.ShowHorizontalList ? StackOrientation.Horizontal : StackOrientation.Vertical
            };

            var scrollActions = new ScrollView() {
                Orientation = e.ShowHorizontalList ? ScrollOrientation.Horizontal : ScrollOrientation.Vertical,
                HorizontalOptions = e.ShowHorizontalList ? LayoutOptions.FillAndExpand : LayoutOptions.Start,
                VerticalOptions = e.ShowHorizontalList ? LayoutOptions.Start : LayoutOptions.FillAndExpand,
                Content = layStackActions 
            };

            UIStack.Children.Add(scrollActions);
            
            vSession = (talrarelVoiceAssist)sender;

            for (int i = 0; i < e.ListOfActions.Count; i++)
            {
                var uiInput = new talrarelIconTile()
                {
                    HorizontalOptions = LayoutOptions.Start,
                    Text = e.ListOfActions[i].Action,
                    TileIcon = e.ListOfActions[i].Icon,
                    TextPosition = e.ShowHorizontalList ? talrarelIconTile.TextPositions.InsideRightInStack : talrarelIconTile.TextPositions.InsideBelowIcon
                };

                layStackActions.Children.Add(uiInput);

                // A tap sends the tile's text through the vSession field as it is at tap time,
                // which is the same path that spoken input takes.
                uiInput.TileClicked += (a, c) => vSession.SetInput(uiInput.Text);
            }

            // The card becomes currentCard before it is appended, so a spoken choice lands under
            // this list instead of the previous card.
            currentCard = UIStack;
            ActionContentStack.Children.Add(UIStack);
            ActionContentStack.Children.Add(new talrarelBoxView() { DisplayType = talrarelBoxView.DisplayTypes.HorizontalDivider });
            vSession = (talrarelVoiceAssist)sender;

            StartListening();
        }

        /// <summary>
        /// Stops the speech engine directly when the page leaves the screen; this method itself
        /// leaves the mic icon and rotation as they are.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (speak != null)
            {
                speak.Stop();
            }
        }
    }
}
