using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IxtaVel.Common;

/// <summary>Base of the tab screens: names the element to focus when the screen gets focus or is loaded.</summary>
public class FTUserControl : UserControl
{
    public FTUserControl()
    {
        Loaded += new RoutedEventHandler(FTUserControl_Loaded);
    }

    /// <summary>C1's anchors under the short name the screens use (they import only IxtaVel.Common).</summary>
    public static class Anchor
    {
        public const C1.Silverlight.Anchor TopLeft = C1.Silverlight.Anchor.TopLeft, TopRight = C1.Silverlight.Anchor.TopRight,
            BottomLeft = C1.Silverlight.Anchor.BottomLeft, BottomRight = C1.Silverlight.Anchor.BottomRight, Center = C1.Silverlight.Anchor.Center,
            Top = C1.Silverlight.Anchor.Top, Middle = C1.Silverlight.Anchor.Middle, MiddleCenter = C1.Silverlight.Anchor.MiddleCenter;
    }

    public Control DefaultFocusElement { get; set; }

    /// <summary>Focuses <see cref="DefaultFocusElement"/>, else the screen.</summary>
    public void FocusDefault() { (DefaultFocusElement ?? this).Focus(); }

    private void FTUserControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (DefaultFocusElement != null) DefaultFocusElement.Focus();
    }
}

/// <summary>Searches of the visual tree.</summary>
public static class VisualTreeExtensions
{
    /// <summary>The first descendant whose type is exactly T (a CheckBox is not taken for a ToggleButton), breadth first; null when none.</summary>
    public static T GetChild<T>(this DependencyObject objParent) where T : DependencyObject
    {
        Queue<DependencyObject> objQueue = new Queue<DependencyObject>();
        if (objParent != null) objQueue.Enqueue(objParent);
        while (objQueue.Count > 0)
        {
            DependencyObject objCurrent = objQueue.Dequeue();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(objCurrent); i++)
            {
                DependencyObject objChild = VisualTreeHelper.GetChild(objCurrent, i);
                if (objChild != null && objChild.GetType() == typeof(T)) return (T)objChild;
                objQueue.Enqueue(objChild);
            }
        }
        return null;
    }
}

/// <summary>A list box whose item clicks toggle the item in a bindable <see cref="SelectedItems"/> list (the hotkey modifiers).</summary>
public class MultiSelectListBox : ListBox
{
    public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register("SelectedItems", typeof(IList), typeof(MultiSelectListBox), new PropertyMetadata(null));
    private bool bResetting;

    public MultiSelectListBox()
    {
        SelectionChanged += new SelectionChangedEventHandler(MultiSelectListBox_SelectionChanged);
    }

    public new IList SelectedItems { get { return (IList)GetValue(SelectedItemsProperty); } set { SetValue(SelectedItemsProperty, value); } }

    private void MultiSelectListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (bResetting || SelectedItem == null) return;
        object objItem = SelectedItem;
        IList lstOld = SelectedItems ?? new List<object>(), lstNew = (IList)Activator.CreateInstance(lstOld.GetType());
        foreach (object objOld in lstOld.Cast<object>().Where(o => !Equals(o, objItem))) lstNew.Add(objOld);
        if (!lstOld.Contains(objItem)) lstNew.Add(objItem);
        bResetting = true;
        SelectedItem = null;
        bResetting = false;
        SelectedItems = lstNew;
    }
}
