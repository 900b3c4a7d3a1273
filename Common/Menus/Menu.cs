/*
 * Defines how a menu opens and the serializable menu record. Defaults (docked left, visible, NaN
 * size) are applied by every constructor and again before deserialization. The copy constructor
 * copies all writable public properties by reflection.
 */
using System.Reflection;
using System.Runtime.Serialization;
using C1.Silverlight;

namespace IxtaVel.Common;

#region BrowserMode

/// <summary>How a menu opens: M0 in a tab; M1 (Internal) the product's page in the browser; M2 (HTML, THIRDPARTY) a third-party page.</summary>
public enum BrowserMode { M0 = 0, M1 = 1, Internal = 1, INTERNAL = 1, M2 = 2, HTML = 2, THIRDPARTY = 2 }

#endregion

#region Menu

[DataContract(Namespace = DataNamespace)]
public class Menu
{
    public const string DataNamespace = "http://schemas.datacontract.org/2004/07/IxtaVel.Common";

    /// <summary>An empty menu, docked left, visible, size NaN.</summary>
    public Menu() { SetDefaults(); }

    /// <summary>A copy of another menu (empty when null).</summary>
    public Menu(Menu objMenu) : this()
    {
        if (objMenu == null) return;
        // Reflection copies each writable public property, so a new property is copied without
        // changing this loop; the read-only Browser is skipped.
        foreach (PropertyInfo objProp in typeof(Menu).GetProperties())
            if (objProp.CanWrite) objProp.SetValue(this, objProp.GetValue(objMenu));
    }

    [DataMember] public string AppMode { get; set; }
    [DataMember] public BrowserMode BrowserMode { get; set; }
    [DataMember] public string BrowserURL { get; set; }
    [DataMember] public Dock Dock { get; set; }
    [DataMember] public string DockGroupId { get; set; }
    [DataMember] public bool GroupDock { get; set; }
    [DataMember] public string ImageId { get; set; }
    [DataMember] public bool IsGadget { get; set; }
    [DataMember] public bool IsModal { get; set; }
    [DataMember] public bool IsMultipleAllowed { get; set; }
    [DataMember] public bool IsMultipleContainer { get; set; }
    [DataMember] public bool IsPopUp { get; set; }
    [DataMember] public bool IsSliding { get; set; }
    [DataMember] public bool IsVisible { get; set; }
    [DataMember] public int MaxViews { get; set; }
    [DataMember] public string MenuHeader { get; set; }
    [DataMember] public double MenuHeight { get; set; }
    [DataMember] public string MenuId { get; set; }
    [DataMember] public double MenuWidth { get; set; }
    [DataMember] public string ParentDockGroupId { get; set; }
    [DataMember] public string ParentMenuId { get; set; }
    [DataMember] public string ProductID { get; set; }
    [DataMember] public string ToolTip { get; set; }
    [DataMember] public string UIContainerId { get; set; }

    /// <summary>
    /// Joins mode and URL with a bar, e.g. M0 and "page" give "M0|page".
    /// </summary>
    public string Browser { get { return BrowserMode + "|" + BrowserURL; } }

    public override string ToString() { return MenuHeader ?? string.Empty; }

    /// <summary>
    /// The data contract serializer creates objects without running a constructor, so defaults are
    /// set here; a member absent from the data keeps IsVisible true and sizes NaN.
    /// </summary>
    [OnDeserializing]
    private void OnDeserializing(StreamingContext objContext) { SetDefaults(); }

    private void SetDefaults()
    {
        // NaN fails the greater-than-zero test in MenuManager.OpenPage, so a page opened for an
        // unsized menu falls back to 800 by 500 outside the browser.
        Dock = Dock.Left; IsVisible = true; MenuHeight = double.NaN; MenuWidth = double.NaN;
    }
}

#endregion
