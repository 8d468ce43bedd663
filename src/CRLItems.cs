/*
 * Exposes a list of CRLItem objects to COM as a read-only, index-based collection. The list is
 * held by reference, so later changes to it show through Count and Item.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ZalroRio
{
  [ComVisible(true)]
  [Guid("743D7999-876A-423D-B69D-A4A63DCA0003")]
  [ClassInterface(ClassInterfaceType.None)]
  [ComDefaultInterface(typeof(ICRLItems))]
  public class CRLItems: ICRLItems
  {
    private readonly List<CRLItem> _items;

    public CRLItems(List<CRLItem> items)
    {
      _items = items;
    }

    public int Count
    {
      get
      {
        return _items.Count;
      }
    }

    public CRLItem Item(int index)
    {
      return _items[index];
    }
  }
}
