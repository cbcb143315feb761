// Stand-in for TextMeshPro (namespace TMPro): a UI text that keeps the string it shows. Not its code.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour
    {
        public string text;
    }
}
