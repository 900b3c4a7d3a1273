using System;
using System.Windows;
using System.Windows.Controls;
using C1.Silverlight;

namespace IxtaVel.Common;

/// <summary>In-app window for an allied page (chat, RSS, links, browser menus) out of browser; the page is not rendered, the window names its address.</summary>
public class LanteTorAllied : C1Window
{
    public LanteTorAllied(string strUrl)
    {
        Url = strUrl;
        Name = "LanteTorAllied";
        Content = new TextBlock() { Name = "txtAlliedUrl", Text = strUrl, TextWrapping = TextWrapping.Wrap };
    }

    public string Url { get; private set; }
}

/// <summary>Second-level authentication: asks for the one-time code; OK closes with DialogResult OK (<see cref="OTPToken"/> set), Cancel with Cancel.</summary>
public class SecondLevelAuth : C1Window
{
    private readonly TextBox txtOTP = new TextBox() { Name = "txtOTP", Width = 200 };
    private readonly TextBlock txtValidation = new TextBlock() { Name = "txtAuthValidation", TextWrapping = TextWrapping.Wrap };

    public SecondLevelAuth()
    {
        Header = "Second Level Authentication";
        Name = "SecondLevelAuth";
        StackPanel objPanel = new StackPanel() { Margin = new Thickness(10) }, objButtons = new StackPanel() { Orientation = Orientation.Horizontal };
        Button btnOK = new Button() { Content = "OK", Name = "btnAuthOK" }, btnCancel = new Button() { Content = "Cancel", Name = "btnAuthCancel" };
        btnOK.Click += new RoutedEventHandler(btnOK_Click);
        btnCancel.Click += new RoutedEventHandler(btnCancel_Click);
        objButtons.Children.Add(btnOK);
        objButtons.Children.Add(btnCancel);
        foreach (UIElement objChild in new UIElement[] { new TextBlock() { Text = "Enter the code sent to you" }, txtOTP, txtValidation, objButtons }) objPanel.Children.Add(objChild);
        Content = objPanel;
    }

    public string OTPToken { get { return txtOTP.Text.Trim(); } }

    /// <summary>Whether a new code may be asked for (the site's answer 10063 forbids it).</summary>
    public bool IsGenerateCipherEnabled { get; set; }

    /// <summary>Shows a message (e.g. why the last code failed).</summary>
    public void DisplayValidation(string strMessage) { txtValidation.Text = strMessage; }

    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
        if (OTPToken.Length == 0) DisplayValidation("Please enter the code.");
        else DialogResult = MessageBoxResult.OK;
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e) { DialogResult = MessageBoxResult.Cancel; }
}
