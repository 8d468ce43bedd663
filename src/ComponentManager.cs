/*
 * Exposes a COM-creatable object, registered under the ProgId SystematicCOM.ComponentManager,
 * whose only member reports a version string, a fixed literal.
 */
namespace ZalroRio
{
    /// <summary>
    /// AutoDual gives COM clients a class interface usable both through IDispatch and through the
    /// vtable.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("5A188E2D-109E-4A17-AA65-9967D39EF0D2")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ProgId("SystematicCOM.ComponentManager")]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(IComponentManager))]
    public class ComponentManager : IComponentManager
    {
        #region Implementation of IComponentManager

        public string GetVersion()
        {
            return "0.0.0.0";
        }

        #endregion
    }
}
