// Stand-in for UnityEngine.UI (Unity's UI package): the RawImage the HUD turns on and off. Not Unity's code.
namespace UnityEngine.UI
{
    public class RawImage : Behaviour
    {
    }
}
