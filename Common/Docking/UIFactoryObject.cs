using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace IxtaVel.Common
{
    #region UIFactoryObject

    [DataContract(Namespace = Menu.DataNamespace)]
    public class UIFactoryObject
    {
        [DataMember] public bool IsSelected { get; set; }
        [DataMember] public Menu MenuItem { get; set; }
        [DataMember] public object[] Params { get; set; }

        /// <summary>Equal when the menus match in what the user can change: id, dock side, visibility, floating, size (NaN equals NaN).</summary>
        public override bool Equals(object obj)
        {
            UIFactoryObject objOther = obj as UIFactoryObject;
            Menu objA = MenuItem, objB = objOther == null ? null : objOther.MenuItem;
            if (objA == null || objB == null) return objOther != null && objA == objB;
            return objA.MenuId == objB.MenuId && objA.Dock == objB.Dock && objA.IsVisible == objB.IsVisible && objA.IsPopUp == objB.IsPopUp
                && SameSize(objA.MenuWidth, objB.MenuWidth) && SameSize(objA.MenuHeight, objB.MenuHeight);
        }

        /// <summary>Hash of the menu id.</summary>
        public override int GetHashCode() { return MenuItem == null || MenuItem.MenuId == null ? 0 : MenuItem.MenuId.GetHashCode(); }

        private static bool SameSize(double dA, double dB)
        {
            return double.IsNaN(dA) || double.IsNaN(dB) ? double.IsNaN(dA) && double.IsNaN(dB) : Math.Abs(dA - dB) < 0.5;
        }
    }

    #endregion

    #region SavedWorkSpaceObject

    /// <summary>A saved workspace as the manage-workspace window lists it.</summary>
    public class SavedWorkSpaceObject
    {
        public string FileName { get; set; }
        public bool CanDelete { get; set; }
        public bool IsLoaded { get; set; }
    }

    #endregion
}

namespace SLDataContracts.WorkspaceService
{
    using IxtaVel.Common;

    /// <summary>The workspace file format: a DataContractSerializer list of UIFactoryObject.</summary>
    public static class WorkspaceSerializer
    {
        private static readonly DataContractSerializer objSerializer = new DataContractSerializer(typeof(List<UIFactoryObject>));

        /// <summary>The XML text of a workspace.</summary>
        public static string Serialize(List<UIFactoryObject> lstItems)
        {
            StringWriter objWriter = new StringWriter();
            using (XmlWriter objXml = XmlWriter.Create(objWriter)) objSerializer.WriteObject(objXml, lstItems);
            return objWriter.ToString();
        }

        /// <summary>The workspace of an XML text (throws when invalid).</summary>
        public static List<UIFactoryObject> Deserialize(string strXml)
        {
            using (XmlReader objXml = XmlReader.Create(new StringReader(strXml))) return (List<UIFactoryObject>)objSerializer.ReadObject(objXml);
        }
    }
}
