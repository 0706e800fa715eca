/*
 * Base control for the client's pages: it raises navigation and exit events, turns visibility
 * changes into enter and leave hooks, and wraps lookups of named template parts. Most helpers find
 * a part by name with GetTemplateChild and return null (or an empty string) when it is missing, so
 * callers must check the result. GetChild applies the template before the lookup, while the other
 * helpers assume the template has already been applied. Localized text comes from the
 * "EnglishLanguage" resource by XPath.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Animation;
using ObreVel.Utilities;
using System.Windows.Media.Effects;
using System.ComponentModel;

namespace ObreVel.Pages
{
    /// <summary>
    /// Base class for pages
    /// </summary>
    public class PageBase : UserControl
    {
        #region Fields

        /// <summary>
        /// Raised when a top navigation button is clicked.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<string> NavigationButtonClick;
        /// <summary>
        /// Raised when the user clicks OK when a button screen is up.
        /// </summary>
        public event RoutedEventHandler Exit;

        /// <summary>
        /// Signature of the callback that derived pages receive in OnClosing, carrying whether
        /// closing should be cancelled.
        /// </summary>
        public delegate void ClosingDelegate(bool cancel);

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the PageBase class.
        /// </summary>
        public PageBase()
            : base()
        {
            // Hooks visibility so every show or hide of the page calls OnPageEnter or OnPageLeave.
            this.IsVisibleChanged += PageBaseIsVisibleChanged;
        }

        #endregion

        #region Support Functions

        /// <summary>
        /// Action Navigation Button Click
        /// </summary>
        protected void OnNavigationButtonClick(string pageId)
        {
            // Call the event
            if (NavigationButtonClick != null)
            {
                // The old value is always empty; subscribers read the target page id from
                // NewValue.
                NavigationButtonClick(this, new RoutedPropertyChangedEventArgs<string>("", pageId));
            }
        }

        /// <summary>
        /// No-op hook; derived pages override it to veto closing through e or to call exitAction
        /// when they finish.
        /// </summary>
        public virtual void OnClosing(System.ComponentModel.CancelEventArgs e, ClosingDelegate exitAction)
        {
        }

        // Raise Exit event
        protected virtual void OnExit()
        {
            // Call the event
            if (Exit != null)
            {
                // Subscribers receive null event args and must not dereference them.
                Exit(this, null);
            }
        }

        #endregion
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
        /// <summary>
        /// NewValue is true when the page becomes visible, which calls OnPageEnter; false calls
        /// OnPageLeave, so a page that is hidden and shown again runs both hooks again.
        /// </summary>
        void PageBaseIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool) e.NewValue)
            {
                OnPageEnter();
            }
            else
            {
                OnPageLeave();
            }
        }

        public virtual void OnPageEnter()
        {
        }

        public virtual void OnPageLeave()
        {
        }

        /// <summary>
        /// ApplyTemplate runs first so the lookup also works before the control has been laid out;
        /// it returns null when no part has that name.
        /// </summary>
        public object GetChild(String childName)
        {
            ApplyTemplate();
            return GetTemplateChild(childName);
        }

        #region Utility functions

        /// <summary>
        /// Sets the focus to desired element
        /// </summary>
        /// <param name="elementName"></param>
        protected void SetFocusedElement(String elementName)
        {
            // Does nothing if the part is missing or cannot take input.
            IInputElement element = GetTemplateChild(elementName) as IInputElement;
            if (element != null)
            {
                System.Windows.Input.Keyboard.Focus(element);
            }
        }

        /// <summary>
        /// Sets the Click event handler to a desired button
        /// </summary>
        /// <param name="btnName">Button name</param>
        /// <param name="handler">Handler</param>
        /// <returns>The button itself</returns>
        protected Button AddClickHandler(String btnName, RoutedEventHandler handler)
        {
            // Returns null when the button is missing. Each call adds another handler, so calling
            // it twice for the same button runs the handler twice per click.
            Button button = GetTemplateChild(btnName) as Button;
            if (button != null)
            {
                button.Click += handler;
            }

            return button;
        }

        /// <summary>
        /// Sets the text to a desired textbox
        /// </summary>
        /// <param name="elementName">Textbox name</param>
        /// <param name="elementText">Text to set</param>
        /// <returns>As a result returns the textbox</returns>
        protected TextBox SetTextToTextBox(String elementName, String elementText)
        {
            // Returns null and sets nothing when no TextBox has that name.
            TextBox textBox = GetTemplateChild(elementName) as TextBox;
            if (textBox != null)
            {
                textBox.Text = elementText;
                return textBox;
            }
            return null;
        }

        /// <summary>
        /// Returns the text of a textbox; an empty string when there is no such textbox
        /// </summary>
        protected String GetTextBoxText(String elementName)
        {
            TextBox textBox = GetTemplateChild(elementName) as TextBox;
            return textBox != null ? textBox.Text : "";
        }

        /// <summary>
        /// Sets text to a desired password box
        /// </summary>
        /// <param name="elementName">Password box name</param>
        /// <param name="elementText">Text to set</param>
        /// <returns>As a result returns the password box</returns>
        protected PasswordBox SetTextToPasswordBox(String elementName, String elementText)
        {
            // Returns null when no PasswordBox has that name.
            PasswordBox passwordBox = GetTemplateChild(elementName) as PasswordBox;
            if (passwordBox != null)
            {
                passwordBox.Password = elementText;
                return passwordBox;
            }
            return null;
        }

        /// <summary>
        /// Returns a password from password box
        /// </summary>
        /// <param name="elementName">Element name</param>
        /// <returns>Returns the password</returns>
        protected String GetPasswordBoxText(String elementName)
        {
            PasswordBox passwordBox = GetTemplateChild(elementName) as PasswordBox;
            if (passwordBox != null)
            {
                return passwordBox.Password;
            }
            // A missing box yields an empty string, the same as an empty password.
            return "";
        }

        /// <summary>
        /// Creates a text binding for required element in the language XML
        /// </summary>
        /// <param name="textXPath">XPath to the element</param>
        /// <returns>Returns the binding</returns>
        protected Binding GetTextBinding(String textXPath)
        {
            // The binding reads from the "EnglishLanguage" resource at the given XPath;
            // FindResource throws if that resource cannot be found.
            Binding textBind = new Binding();
            textBind.Source = FindResource("EnglishLanguage");
            textBind.XPath = textXPath;

            return textBind;
        }

        /// <summary>
        /// Return the message from the language XML
        /// </summary>
        /// <param name="textXPath">XPath to the element</param>
        /// <returns>Returns string with message</returns>
        protected String GetMessage(String textXPath)
        {
            return Messages.GetMessage(textXPath);
        }

        /// <summary>
        /// Enables or disables a UIElement
        /// </summary>
        /// <param name="elementName">Element name</param>
        /// <param name="enable">Enable or disable</param>
        /// <returns>Returns the element</returns>
        protected UIElement EnableElement(String elementName, Boolean enable)
        {
            // A missing element, or one that is not a UIElement, gives null and changes nothing.
            UIElement element = GetTemplateChild(elementName) as UIElement;
            if (element != null)
            {
                element.IsEnabled = enable;
            }

            return element;
        }

        /// <summary>
        /// Depth-first search: each item is checked by name, then its own items are searched before
        /// its next sibling, so a nested match can win over a later top-level one. Every item must
        /// be a FrameworkElement, because the foreach cast throws otherwise.
        /// </summary>
        protected static FrameworkElement GetMenuItem(string name, ItemsControl menu)
        {
            foreach (FrameworkElement item in menu.Items)
            {
                FrameworkElement menuResult = item.Name == name ? item : null;
                ItemsControl itemsControl = item as ItemsControl;
                if (menuResult == null && itemsControl != null)
                    menuResult = GetMenuItem(name, itemsControl);
                if (menuResult != null)
                    return menuResult;
            }

            // Null means no item at any depth has that name.
            return null;
        }
        #endregion
    }
}
