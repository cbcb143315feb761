// Stand-in for Unity's Input System package (UnityEngine.InputSystem): an action's callback context
// that reads back the value the host performs the action with. Not the package's code.
namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        public struct CallbackContext
        {
            readonly object value;

            public CallbackContext(object value) => this.value = value;

            public T ReadValue<T>() where T : struct => (T)value;
        }
    }
}

// Named in PlayerController's usings only; an assembly shows a namespace by a type in it.
namespace UnityEngine.InputSystem.LowLevel
{
    internal class Named
    {
    }
}
