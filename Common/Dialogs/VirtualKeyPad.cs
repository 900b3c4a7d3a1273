using System;
using System.Windows;
using System.Windows.Controls;

namespace IxtaVel.Common;

/// <summary>
/// On-screen keypad for passwords: digits, lower-case letters and "Back". Each click raises
/// <see cref="KeyPadClick"/> with the key's text in UserState (one character, or "Back").
/// </summary>
public class VirtualKeyPad : UserControl
{
    public event EventHandler<LoadXapCompletedEventArgs> KeyPadClick;

    public VirtualKeyPad()
    {
        StackPanel objRows = new StackPanel();
        foreach (string strRow in new[] { "1234567890", "qwertyuiop", "asdfghjkl", "zxcvbnm" })
        {
            StackPanel objRow = new StackPanel() { Orientation = Orientation.Horizontal };
            foreach (char chKey in strRow) objRow.Children.Add(CreateKey(chKey.ToString()));
            objRows.Children.Add(objRow);
        }
        ((StackPanel)objRows.Children[3]).Children.Add(CreateKey("Back"));
        Content = objRows;
    }

    private Button CreateKey(string strKey)
    {
        Button objKey = new Button() { Content = strKey, Tag = strKey, Name = "btnKey" + strKey, Margin = new Thickness(1) };
        objKey.Click += new RoutedEventHandler(objKey_Click);
        return objKey;
    }

    private void objKey_Click(object sender, RoutedEventArgs e)
    {
        if (KeyPadClick != null) KeyPadClick(this, new LoadXapCompletedEventArgs(null, null, false, ((Button)sender).Tag));
    }
}
