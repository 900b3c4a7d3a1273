/*
 * Holds six plain settable properties describing one item (user id, item id, type, name, selection
 * flag and a maximum length), with no logic or checks of its own.
 */
using System;

namespace IxtaVel{
  public class SaveOnLogoutObject{
      private string _sUId;
      public string UId
      {
          get{ return _sUId;}
          set{ _sUId = value;}
      }
      private string _sItemId;
      public string ItemId
      {
          get{ return _sItemId;}
          set{ _sItemId = value;}
      }
      private string _sType;
      public string Type
      {
          get { return _sType; }
          set { _sType = value; }
      }
      private string _sName;
      public string Name
      {
         get { return _sName; }
          set { _sName = value; }
      }
      private bool _bIsSelected;
      public bool IsSelected
      {
          get { return _bIsSelected;}
          set { _bIsSelected = value;}
      }
      /// <summary>
      /// Nothing in this class checks Name or any other value against MaxLength.
      /// </summary>
      private int _iMaxLength;
      public int MaxLength
      {
          get{ return _iMaxLength;}
          set { _iMaxLength = value; }
      }
  }
}
