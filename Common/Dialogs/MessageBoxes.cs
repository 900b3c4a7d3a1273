/*
 * Builds a modal message window in code. The static Show overloads map the requested button set to
 * an array of results, build the window, center it on the root visual and show it modally. Each
 * button carries its result in Tag. Clicks, Escape and closing the window all go through Answer,
 * which acts once per window: it sets DialogResult, closes, then runs the callback. FTSLMessageBox
 * forwards to this class, casting its own enum to C1MessageBoxButton by value. Failures are
 * logged, not thrown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using C1.Silverlight;

namespace IxtaVel.Common;

/// <summary>Buttons of an <see cref="FTSLMessageBox"/> (MessageBox = OK only; values as C1MessageBoxButton).</summary>
public enum FTSLMessageBoxType { MessageBox, OKCancel, YesNo, YesNoCancel }

/// <summary>
/// The product's message box: a modal window with the message and the buttons asked for ("OK", "Cancel",
/// "Yes", "No"); the callback gets the button clicked. Escape (or the close button) answers Cancel, else No, else OK.
/// </summary>
public class MELBERENMessageBox : C1Window
{
    /// <summary>
    /// May be null, in which case answering only closes the window.
    /// </summary>
    private readonly Action<MessageBoxResult> objCallback;
    /// <summary>
    /// Chosen once in the constructor from the buttons shown.
    /// </summary>
    private readonly MessageBoxResult enmEscape;
    /// <summary>
    /// Close() raises Closed, which calls Answer again; this flag makes the second call return, so
    /// the callback runs once.
    /// </summary>
    private bool bAnswered;

    #region Show

    /// <summary>
    /// OK button only, with no callback.
    /// </summary>
    public static void Show(string strMessage, string strCaption) { Show(strMessage, strCaption, C1MessageBoxButton.OK, null); }

    public static void Show(string strMessage, string strCaption, Action<MessageBoxResult> objCallback) { Show(strMessage, strCaption, C1MessageBoxButton.OK, objCallback); }

    public static void Show(string strMessage, string strCaption, C1MessageBoxButton enmButtons) { Show(strMessage, strCaption, enmButtons, null); }

    /// <summary>Shows the message with the buttons (the icon is not drawn).</summary>
    public static void Show(string strMessage, string strCaption, C1MessageBoxButton enmButtons, C1MessageBoxIcon enmIcon) { Show(strMessage, strCaption, enmButtons, null); }

    /// <summary>Shows the message with the buttons; the callback gets the button clicked.</summary>
    public static void Show(string strMessage, string strCaption, C1MessageBoxButton enmButtons, Action<MessageBoxResult> objCallback)
    {
        try
        {
            // Any value other than the three listed, OK included, shows OK only.
            MessageBoxResult[] arrButtons = enmButtons == C1MessageBoxButton.OKCancel ? new[] { MessageBoxResult.OK, MessageBoxResult.Cancel }
                : enmButtons == C1MessageBoxButton.YesNo ? new[] { MessageBoxResult.Yes, MessageBoxResult.No }
                : enmButtons == C1MessageBoxButton.YesNoCancel ? new[] { MessageBoxResult.Yes, MessageBoxResult.No, MessageBoxResult.Cancel }
                : new[] { MessageBoxResult.OK };
            MELBERENMessageBox objBox = new MELBERENMessageBox(strMessage, strCaption, arrButtons, objCallback);
            objBox.Position(Anchor.Center, Application.Current.RootVisual as FrameworkElement, Anchor.Center);
            // If building or showing throws, the error is only logged and the callback never runs.
            objBox.ShowModal();
        }
        catch (Exception ex)
        {
            LogManager.WriteErrorLog("MessageBoxes.cs", "Show", ex);
        }
    }

    #endregion

    #region Window

    private MELBERENMessageBox(string strMessage, string strCaption, MessageBoxResult[] arrButtons, Action<MessageBoxResult> objCallback)
    {
        this.objCallback = objCallback;
        // For example, YesNo gives No, OK gives OK and YesNoCancel gives Cancel.
        enmEscape = arrButtons.Contains(MessageBoxResult.Cancel) ? MessageBoxResult.Cancel : arrButtons.Contains(MessageBoxResult.No) ? MessageBoxResult.No : MessageBoxResult.OK;
        Header = strCaption;
        Name = "MessageBox";
        StackPanel objPanel = new StackPanel() { Margin = new Thickness(10) }, objButtons = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        objPanel.Children.Add(new TextBlock() { Name = "txtMessage", Text = strMessage ?? string.Empty, TextWrapping = TextWrapping.Wrap });
        foreach (MessageBoxResult enmResult in arrButtons)
        {
            // The text and name come from the enum name, e.g. "Yes" and "btnYes"; Tag holds the
            // result that the click handler reads back.
            Button objButton = new Button() { Content = enmResult.ToString(), Tag = enmResult, Name = "btn" + enmResult, Width = 75 };
            objButton.Click += new RoutedEventHandler(objButton_Click);
            objButtons.Children.Add(objButton);
        }
        objPanel.Children.Add(objButtons);
        Content = objPanel;
        KeyDown += new KeyEventHandler(MELBERENMessageBox_KeyDown);
        // Closing by the window's own close button answers with the escape result.
        Closed += new EventHandler(MELBERENMessageBox_Closed);
    }

    private void objButton_Click(object sender, RoutedEventArgs e) { Answer((MessageBoxResult)((Button)sender).Tag); }

    private void MELBERENMessageBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Escape) return;
        // Marking the key handled keeps Escape from reaching other handlers.
        e.Handled = true;
        Answer(enmEscape);
    }

    private void MELBERENMessageBox_Closed(object sender, EventArgs e) { Answer(enmEscape); }

    private void Answer(MessageBoxResult enmResult)
    {
        if (bAnswered) return;
        // Set before Close, because Close re-enters through the Closed handler.
        bAnswered = true;
        try
        {
            DialogResult = enmResult;
            Close();
            // The callback runs after the window has closed; an exception inside it is logged
            // here.
            if (objCallback != null) objCallback(enmResult);
        }
        catch (Exception ex)
        {
            LogManager.WriteErrorLog("MessageBoxes.cs", "Answer", ex);
        }
    }

    #endregion
}

/// <summary>The message box of the newer screens: a <see cref="MELBERENMessageBox"/>.</summary>
public static class FTSLMessageBox
{
    public static void Show(string strMessage, string strCaption) { MELBERENMessageBox.Show(strMessage, strCaption); }

    public static void Show(string strMessage, string strCaption, Action<MessageBoxResult> objCallback) { MELBERENMessageBox.Show(strMessage, strCaption, objCallback); }

    public static void Show(string strMessage, string strCaption, FTSLMessageBoxType enmType) { Show(strMessage, strCaption, enmType, null); }

    /// <summary>Shows the message with the type's buttons; the callback gets the button clicked.</summary>
    public static void Show(string strMessage, string strCaption, FTSLMessageBoxType enmType, Action<MessageBoxResult> objCallback)
    {
        // The cast relies on FTSLMessageBoxType's values matching C1MessageBoxButton, so
        // MessageBox maps to OK.
        MELBERENMessageBox.Show(strMessage, strCaption, (C1MessageBoxButton)enmType, objCallback);
    }

    public static void Show(string strMessage, string strCaption, C1MessageBoxButton enmButtons, Action<MessageBoxResult> objCallback) { MELBERENMessageBox.Show(strMessage, strCaption, enmButtons, objCallback); }
}
