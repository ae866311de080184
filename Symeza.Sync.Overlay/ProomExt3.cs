/*
 * Inherits all behaviour from ProomExt1; its place in _SlotClasses makes it the Error overlay,
 * slot 2.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

using LogicNP.EZShellExtensions;

using Symeza.Sync.DataAccess;

using Symeza.ProSystem.Trace;

namespace Symeza.Sync
{
  [ComVisible(true), Guid("C1C6AB57-2D5E-4D51-9595-777AFBC45EA1")]
  public class ProomExt3 : ProomExt1
  {
    public ProomExt3() : base()
    {
    }
  }
}
