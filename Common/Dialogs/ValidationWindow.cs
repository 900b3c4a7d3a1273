using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using C1.Silverlight;

namespace IxtaVel.Common;

/// <summary>
/// A window listing the validation errors of its root element's data context (any INotifyDataErrorInfo,
/// e.g. a BaseViewModel), shown at the element used (e.g. the submit button). OK, Enter or Escape closes it.
/// </summary>
public class ValidationWindow : C1Window
{
    private readonly FrameworkElement objRoot;
    private readonly StackPanel pnlErrors = new StackPanel() { Name = "pnlErrors", Margin = new Thickness(10) };

    public ValidationWindow(FrameworkElement objRootElement, double dWidth, double dHeight, string strCaption)
    {
        objRoot = objRootElement;
        Width = dWidth;
        Height = dHeight;
        Header = strCaption;
        Name = "ValidationWindow";
        Button btnOK = new Button() { Content = "OK", Name = "btnValidationOK", Width = 75, HorizontalAlignment = HorizontalAlignment.Right };
        btnOK.Click += new RoutedEventHandler(btnOK_Click);
        StackPanel objPanel = new StackPanel();
        objPanel.Children.Add(pnlErrors);
        objPanel.Children.Add(btnOK);
        Content = objPanel;
        KeyDown += new KeyEventHandler(ValidationWindow_KeyDown);
    }

    /// <summary>The error messages of the root's data context now (all properties).</summary>
    public List<string> GetErrorMessages()
    {
        INotifyDataErrorInfo objInfo = objRoot == null ? null : objRoot.DataContext as INotifyDataErrorInfo;
        IEnumerable objErrors = objInfo == null || !objInfo.HasErrors ? null : objInfo.GetErrors(null);
        return objErrors == null ? new List<string>() : objErrors.Cast<object>().Select(o => Convert.ToString(o)).Distinct().ToList();
    }

    /// <summary>Lists the current errors and shows the window at the element (modal or not; the offset moves it down); closes it when there are none.</summary>
    public void DisplayValidation(Anchor enmAnchor, FrameworkElement objElement, Anchor enmElementAnchor, bool bModal, int iOffset)
    {
        try
        {
            pnlErrors.Children.Clear();
            foreach (string strError in GetErrorMessages()) pnlErrors.Children.Add(new TextBlock() { Text = strError, TextWrapping = TextWrapping.Wrap });
            if (pnlErrors.Children.Count == 0)
            {
                Close();
                return;
            }
            Position(enmAnchor, objElement ?? objRoot, enmElementAnchor);
            Top += iOffset;
            if (!IsOpen)
            {
                if (bModal) ShowModal(); else Show();
            }
        }
        catch (Exception ex)
        {
            LogManager.WriteErrorLog("ValidationWindow.cs", "DisplayValidation", ex);
        }
    }

    private void btnOK_Click(object sender, RoutedEventArgs e) { Close(); }

    private void ValidationWindow_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Escape && e.Key != Key.Enter) return;
        e.Handled = true;
        Close();
    }
}
