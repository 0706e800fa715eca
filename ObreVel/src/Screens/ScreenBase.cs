/*
 * Switches which named child of the screen template is shown, using storyboards looked up on the
 * element or at application level. Three names record the transition state: the element currently
 * shown, a cached name that seeds the current one when it is empty, and the target of a pending
 * switch. SetVisible hides the old element, shows the new one and parks the hide storyboard on a
 * stack. StoryboardHideCompleted, a later SetVisible or the timer callback finishes the switch
 * through SetVisibleElement, which records the new current element.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using System.Timers;
using ObreVel.Pages;
using System.Windows.Threading;

namespace ObreVel.Screens
{
    /// <summary>
    /// Adds animated switching between child screens to the page hooks of PageBase.
    /// </summary>
    public class ScreenBase : PageBase
    {
        #region Fields

        private const int _animationInterval = 1000; //milliseconds

        private Timer _changeTimer;
        /// <summary>
        /// Name of the element treated as shown; empty means it has not been decided yet.
        /// </summary>
        private string _currentElementName = "";
        /// <summary>
        /// Set by the SetCurrentNameElement helpers and copied into _currentElementName by
        /// SetVisible when that is empty, then cleared.
        /// </summary>
        private string _cachedElementName = "";
        /// <summary>
        /// Target of the switch in progress; the completion paths show this element.
        /// </summary>
        private string _newElementName = "";
        /// <summary>
        /// Holds the hide storyboard whose Completed handler is still attached; SetVisible pops any
        /// leftover before pushing, so it holds at most one.
        /// </summary>
        private Stack<Storyboard> _storyboardStack = new Stack<Storyboard>();

        /// <summary>
        /// Set by SetVisible to the element being replaced, just before a switch starts.
        /// </summary>
        private string _previousPage = "";
        public string PreviousPage
        {
            get { return _previousPage; }
            set { _previousPage = value; }
        }

        #endregion

        #region Support Functions

        /// <summary>
        /// Calculates cached element name for SetVisible. Cached element is hided when another screen is shown.
        /// </summary>
        /// <param name="element"></param>
        protected void SetCurrentNameElementByVisibility(FrameworkElement element, String elementName)
        {            
            // A visible element becomes the cached name and a hidden one clears it. With no
            // element, the current name is dropped only when it equals elementName.
            if (element != null)
            {
                if (element.Visibility == System.Windows.Visibility.Visible)
                {
                    _cachedElementName = element.Name;
                }
                else
                {
                    _cachedElementName = "";
                }
            }
            else
            {
                if (elementName == _currentElementName)
                    _currentElementName = "";
            }
        }

        /// <summary>
        /// Same as the visibility variant, except the element's name is cached whatever its
        /// visibility.
        /// </summary>
        protected void SetCurrentNameElement(FrameworkElement element, String elementName)
        {
            if (element != null)
            {
                _cachedElementName = element.Name;
            }
            else
            {
                if (elementName == _currentElementName)
                    _currentElementName = "";
            }
        }

        /// <summary>
        /// The element's own resources take priority; otherwise the application-level storyboard of
        /// that name is used, and null is returned if neither has one.
        /// </summary>
        private Storyboard GetCurrentStoryboard(string NameElement, string NameStoryboard)
        {
            if (NameElement != null)
            {
                FrameworkElement element = GetTemplateChild(NameElement) as FrameworkElement;
                if (element != null)
                {
                    Storyboard stb = element.Resources[NameStoryboard] as Storyboard;
                    if (stb != null)
                        return stb;
                }
            }

            return Application.Current.Resources[NameStoryboard] as Storyboard;
        }

        protected virtual void SetVisible(String ElementName)
        {
            // If a previous switch is still waiting for its hide storyboard, its handler is
            // detached and that switch is finished at once, so two switches never overlap.
            if (_storyboardStack.Count > 0)
            {
                _storyboardStack.Pop().Completed -= new EventHandler(StoryboardHideCompleted);                
                SetVisibleElement(_newElementName);
            }

            // The first switch starts from the cached name, for example one recorded by
            // SetCurrentNameElementByVisibility.
            if (_currentElementName == "")
            {
                _currentElementName = _cachedElementName;
                _cachedElementName = "";
            }

            // Asking for the element that is already current does nothing.
            if (_currentElementName != ElementName)
            {
                //save name of the current element as the previous page
                this.PreviousPage = _currentElementName;

                // Cloned so that the Completed handler attaches to a copy for this one switch
                // rather than to the shared resource.
                Storyboard showStoryboard = GetCurrentStoryboard(ElementName, "PART_StoryboardScreenVisible")?.Clone();
                Storyboard hideStoryboard = GetCurrentStoryboard(_currentElementName, "PART_StoryboardScreenHide")?.Clone();

                if (showStoryboard != null || hideStoryboard != null)
                {
                    _newElementName = ElementName;
                    // The outgoing element is hidden at once, moved behind with ZIndex -1 and made
                    // unclickable while its hide storyboard is pending.
                    UserControl hideElement = GetTemplateChild(_currentElementName) as UserControl;
                    UserControl showElement = GetTemplateChild(_newElementName) as UserControl;

                    if (hideElement != null)
                    {
                        hideElement.Visibility = System.Windows.Visibility.Hidden;
                        hideElement.SetValue(Panel.ZIndexProperty, -1);
                        if (hideStoryboard != null)
                        {
                            // Pushed so that StoryboardHideCompleted or the next SetVisible can
                            // pop it and finish the switch.
                            _storyboardStack.Push(hideStoryboard);
                            hideStoryboard.Completed += new EventHandler(StoryboardHideCompleted);
                            hideElement.IsHitTestVisible = false;
                            hideStoryboard.Begin(hideElement);
                        }
                    }

                    if (showElement != null)
                    {
                        // The incoming element is shown on top with ZIndex 0.
                        showElement.Visibility = System.Windows.Visibility.Visible;
                        showElement.SetValue(Panel.ZIndexProperty, 0);
                        if (showStoryboard != null)
                        {
                            showElement.IsHitTestVisible = true;
                            showStoryboard.Begin(showElement);
                        }
                    }
                }
                else
                {
                    // Without storyboards the switch finishes at once through SetVisibleElement.
                    _newElementName = ElementName;
                    SetVisibleElement(ElementName);
                }
            }
        }

        private delegate void ChangeTimerElapsedDelegate();

        private void BreakAnimation(String ElementName)
        {
            UserControl element = GetTemplateChild(ElementName) as UserControl;
            if (element != null)
            {
                // Passing null removes the running Margin and Opacity animations, so both
                // properties return to their base values.
                element.BeginAnimation(Panel.MarginProperty, null);
                element.BeginAnimation(UIElement.OpacityProperty, null);
            }
        }
        
        protected void StoryboardHideCompleted(object sender, EventArgs e)
        {
            // A storyboard whose switch a later SetVisible already finished may still complete
            // while it runs; with no switch pending there is nothing to finish.
            if (_storyboardStack.Count == 0)
                return;

            // Pops this storyboard before showing the target, so a later SetVisible does not try
            // to finish it a second time.
            _storyboardStack.Pop();
            SetVisibleElement(_newElementName);
        }
             
        private void ChangeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Timer events arrive on a thread-pool thread, so the work is sent synchronously to
            // the UI dispatcher. Stopping the timer first makes each switch fire once.
            base.Dispatcher.Invoke(DispatcherPriority.Normal, new ChangeTimerElapsedDelegate(delegate
            {
                _changeTimer.Stop();    
                SetVisibleElement(_newElementName);
            }));
        }

        /// <summary>
        /// Hides the recorded current element, then records NameElement as current. NameElement
        /// must name a UserControl in the template, because the show step dereferences it without a
        /// check.
        /// </summary>
        protected virtual void SetVisibleElement(String NameElement)
        {
            UserControl hideElement = GetTemplateChild(_currentElementName) as UserControl;
            if (hideElement != null)
            {
                hideElement.Visibility = System.Windows.Visibility.Hidden;
            }
            UserControl showElement = GetTemplateChild(NameElement) as UserControl;
            showElement.IsHitTestVisible = true;
            _currentElementName = NameElement;
        }
    }

    #endregion
}
