#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
namespace IWshRuntimeLibrary
{
    [System.Runtime.InteropServices.TypeIdentifierAttribute("41904400-BE18-11d3-A28B-00104BD35090", "IWshRuntimeLibrary.IWshShell3")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("41904400-BE18-11d3-A28B-00104BD35090")]
    public partial interface IWshShell3 : IWshShell2
    {
      /// <summary>
      /// Called through dispatch id 1002. The IDispatch object it returns is cast to IWshShortcut
      /// by CreateAutostartEntry before it is set up and saved.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      [System.Runtime.InteropServices.DispIdAttribute(1002)]
      [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
      object CreateShortcut([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string PathLink);
    }
}
